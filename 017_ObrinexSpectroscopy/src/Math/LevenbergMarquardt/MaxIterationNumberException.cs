using System;

namespace Obrinex.Spectroscopy.Math.LevenbergMarquardt
{
    /// <summary>
    /// Thrown when a Levenberg-Marquardt fit reaches its maximum number of iterations without
    /// converging.
    /// </summary>
    public class MaxIterationNumberException : Exception
    {
        public MaxIterationNumberException(string message) : base(message)
        {
        }
    }
}
