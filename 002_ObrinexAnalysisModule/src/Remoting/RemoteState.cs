using System;

namespace Obrinex.AnalysisModule.Remoting
{
    /// <summary>
    /// Outcome of a call to an analysis server: no error, or the exception that stopped it.
    /// </summary>
    public class RemoteState
    {
        public Exception Exception { get; set; }

        public bool NoError => Exception == null;

        /// <summary>
        /// Text for the log: the given message, else the exception's.
        /// </summary>
        public string Message
        {
            get { return message ?? Exception?.Message ?? string.Empty; }
            set { message = value; }
        }

        private string message;

        public RemoteState Clone()
        {
            return new RemoteState { Exception = Exception, message = message };
        }
    }
}
