using System;

namespace Obrinex.Spectroscopy
{
    /// <summary>
    /// Thrown when a measured or read spectrum cannot be used.
    /// </summary>
    public class InvalidSpectrumException : Exception
    {
        public InvalidSpectrumException(string message) : base(message)
        {
        }
    }
}
