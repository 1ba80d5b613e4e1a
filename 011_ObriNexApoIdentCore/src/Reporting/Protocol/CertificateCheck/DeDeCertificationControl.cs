/*
 * Draws a bold heading and four indented rows for the certificate check. Each row is an empty
 * square box followed by a fixed statement, and both are drawn at the same Y position. The method
 * returns false on the first drawing failure. The final feed adds 7 units of extra space after the
 * last row.
 */
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.CertificateCheck;

public class DeDeCertificationControl : IDraw {
  #region Public Methods

  public bool Draw(PdfArgs args) {
    args.Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, args.ReferenceFontSize, PdfColors.Black);
    args.Layout.XPosition = 0;
    if (!args.Layout.AddParagraph("Ergebnis der Prüfung des Zertifikates")) {
      return false;
    }

    args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);
    // some offset for for square position, to show results indented
    double xPosOffset = 5;

    args.Layout.Feed(3 /* some more offset */);
    for (int i = 1; i <= 4; i++) {
      // Each row feeds by the height of the previous paragraph plus 2. In the first pass, that
      // paragraph is the heading.
      args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance + 2);
      args.Layout.XPosition = xPosOffset;
      if (!DrawSquare(args)) {
        return false;
      }

      // The box is one font size wide, so starting the text 1.5 font sizes after the offset leaves
      // a gap of half a font size. With a font size of 10, the box covers 5–15 and the text starts
      // at 20.
      args.Layout.XPosition = xPosOffset + 1.5 * args.ReferenceFontSize;
      if (!args.Layout.AddParagraph(GetText(i))) {
        return false;
      }
    }

    args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance + 7);
    return true;
  }

  #endregion Public Methods

  #region Privates

  /// <summary>
  /// Draws a square with sides of ReferenceFontSize at the current layout position, with a 0.5
  /// border width.
  /// </summary>
  private bool DrawSquare(PdfArgs args) {
    var rect = new PdfRect(
      args.Layout.XPosition,
      args.Layout.YPosition,
      args.ReferenceFontSize,
      args.ReferenceFontSize);

    return args.Layout.AddRectangle(rect, 0.5, PdfColors.Black);
  }

  /// <summary>
  /// Only the numbers 1 to 4 have a text. Any other number returns an empty string.
  /// </summary>
  private string GetText(int number) {
    string result;
    switch (number) {
      case (1):
        result = "Das Zertifikat wurde geprüft. Der Ausgangsstoff entspricht den in der Prüfvorschrift genannten Anforderungen.";
        break;
      case (2):
        result = "Bei Wirkstoffen: Das Prüfzertifikat gibt Auskunft über die GMP-konforme Herstellung des Ausgangsstoffs.";
        break;
      case (3):
        result = "Bei Wirkstoffen: Das Prüfzertifikat gibt keine Auskunft über die GMP-konforme Herstellung des Ausgangsstoffs.";
        break;
      case (4):
        result = "Das Zertifikat wurde geprüft. Der Ausgangsstoff entspricht nicht den in der Prüfvorschrift genannten Anforderungen.";
        break;
      default:
        result = string.Empty;
        break;
    }

    return result;
  }

  #endregion Privates
}
