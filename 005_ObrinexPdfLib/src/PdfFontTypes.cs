/*
 * Gives this library's callers the twelve PDFjet core fonts (Courier and Helvetica in regular,
 * bold, oblique and bold oblique; Times in roman, bold, italic and bold italic) under one class.
 * PdfTableStringCell and Report take their fonts from here.
 */
using PDFjet.NET;

namespace Obrinex.PdfLib
{
  /// <summary>
  /// Defines several PDF font types
  /// </summary>
  public static class PdfFontTypes
  {
		public static readonly CoreFont COURIER = CoreFont.COURIER;
		public static readonly CoreFont COURIER_BOLD = CoreFont.COURIER_BOLD;
		public static readonly CoreFont COURIER_BOLD_OBLIQUE = CoreFont.COURIER_BOLD_OBLIQUE;
		public static readonly CoreFont COURIER_OBLIQUE = CoreFont.COURIER_OBLIQUE;
		public static readonly CoreFont HELVETICA = CoreFont.HELVETICA;
		public static readonly CoreFont HELVETICA_BOLD = CoreFont.HELVETICA_BOLD;
		public static readonly CoreFont HELVETICA_BOLD_OBLIQUE = CoreFont.HELVETICA_BOLD_OBLIQUE;
		public static readonly CoreFont HELVETICA_OBLIQUE = CoreFont.HELVETICA_OBLIQUE;
		public static readonly CoreFont TIMES_BOLD = CoreFont.TIMES_BOLD;
		public static readonly CoreFont TIMES_BOLD_ITALIC = CoreFont.TIMES_BOLD_ITALIC;
		public static readonly CoreFont TIMES_ITALIC = CoreFont.TIMES_ITALIC;
		public static readonly CoreFont TIMES_ROMAN = CoreFont.TIMES_ROMAN;
  }
}
