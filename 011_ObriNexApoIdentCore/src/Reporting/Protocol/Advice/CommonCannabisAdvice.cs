/*
 * Writes the bold red notice that the quantification result is a model prediction and not an
 * identification, then feeds past it.
 */
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.Advice;

public class CommonCannabisAdvice : IDraw {
  #region Methods

  /// <summary>
  /// This is an explicit interface implementation, so callers can only reach it through an IDraw
  /// reference.
  /// </summary>
  bool IDraw.Draw(PdfArgs args)
  {
    args.Layout.SetFont(PdfFontTypes.HELVETICA_BOLD,
      args.ReferenceFontSize, PdfColors.ObrinexRed);
    var cannabisAdvice = Catalog.GetString("Attention: The Quantifier module enables the determination of the THC and CBD content by means of NIR spectroscopy using quantitative methods based on a mathematical-statistical (prediction) model. It is not an identification of THC and CBD in the sense of thinlayer chromatography.");
    args.Layout.XPosition = 0;
    if (!args.Layout.AddParagraph(cannabisAdvice)) {
      return false;
    }

    // to get the next feed automatically correctly calculated
    args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height +
      args.ReferenceLineDistance);

    return true;
  }

  #endregion Methods
}
