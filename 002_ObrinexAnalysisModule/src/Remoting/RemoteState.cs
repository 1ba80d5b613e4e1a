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
        /// Text for the log: the exception's message, else empty.
        /// </summary>
        public string Message => Exception?.Message ?? string.Empty;

        public RemoteState Clone()
        {
            return new RemoteState { Exception = Exception };
        }
    }
}
