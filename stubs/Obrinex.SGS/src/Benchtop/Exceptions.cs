// Stand-in for the Finder spectrometer driver library (Obrinex.SGS.Benchtop): the exceptions
// of a failed acquisition that its callers tell apart.
using System;

namespace Obrinex.SGS.Benchtop
{
  /// <summary>
  /// The transflectance reference is not valid.
  /// </summary>
  public class InvalidTransflectReferenceException : Exception
  {
    public InvalidTransflectReferenceException(string message)
      : base(message)
    {
    }
  }

  /// <summary>
  /// The black (empty) reference could not be acquired or is not valid.
  /// </summary>
  public class BlackReferenceException : Exception
  {
    public BlackReferenceException(string message)
      : base(message)
    {
    }
  }

  /// <summary>
  /// The white reference could not be acquired or is not valid.
  /// </summary>
  public class WhiteReferenceException : Exception
  {
    public WhiteReferenceException(string message)
      : base(message)
    {
    }
  }

  /// <summary>
  /// The sample spectrum failed its distance check, so it is not a valid spectrum.
  /// </summary>
  public class InvalidDistanceException : Exception
  {
    public InvalidDistanceException(string message)
      : base(message)
    {
    }
  }
}
