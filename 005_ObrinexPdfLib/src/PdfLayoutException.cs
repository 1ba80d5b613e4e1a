using Obrinex.Unix;

using System;

namespace Obrinex.PdfLib
{
  /// <summary>
  /// Exception that should be thrown when something goes wrong while layouting PDF files
  /// </summary>
  public class PdfLayoutException : Exception
  {
    #region Members

    /// <summary>
    /// Every constructor sets None, so a caller who needs a specific error kind must assign it
    /// after construction.
    /// </summary>
    public PdfLayoutErrorTypes ErrorType { get; set; }

    #endregion

    #region Creator/Destructor

    /// <summary>
    /// Constructor of PdfLayoutException
    /// </summary>
    public PdfLayoutException()
    {
      ErrorType = PdfLayoutErrorTypes.None;
    }

    /// <summary>
    /// Constructor of PdfLayoutException with a message text
    /// </summary>
    public PdfLayoutException(string msg) : base(msg)
    {
      ErrorType = PdfLayoutErrorTypes.None;
    }

    /// <summary>
    /// Constructor of PdfLayoutException with a message stack
    /// </summary>
    public PdfLayoutException(string msg, Exception inner) : base(msg, inner)
    {
      ErrorType = PdfLayoutErrorTypes.None;
    }

    #endregion
  }
}
