// Stand-in for the Finder spectrometer driver library (Obrinex.SGS): the exception its device
// calls throw.
using System;

namespace Obrinex.SGS
{
  public class SgsException : Exception
  {
    public SgsException(string message)
      : base(message)
    {
    }
  }
}
