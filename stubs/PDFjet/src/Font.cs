// Stand-in for PDFjet.NET's CoreFont and Font: the 14 standard PDF fonts, drawn and measured with
// PDFsharp using Debian's metric-compatible Liberation fonts (see LiberationFontResolver).
using PdfSharp.Drawing;
using PdfSharp.Pdf.Internal;

namespace PDFjet.NET
{
	public enum CoreFont
	{
		COURIER,
		COURIER_BOLD,
		COURIER_OBLIQUE,
		COURIER_BOLD_OBLIQUE,
		HELVETICA,
		HELVETICA_BOLD,
		HELVETICA_OBLIQUE,
		HELVETICA_BOLD_OBLIQUE,
		TIMES_ROMAN,
		TIMES_BOLD,
		TIMES_ITALIC,
		TIMES_BOLD_ITALIC,
		SYMBOL,
		ZAPF_DINGBATS,
	}

	public class Font
	{
		static readonly object measure_lock = new object ();
		static XGraphics measure_context;

		readonly string family;
		readonly XFontStyleEx style;

		public Font (PDF pdf, CoreFont core_font)
		{
			string name = core_font.ToString ();
			family = name.StartsWith ("COURIER") ? "Courier" : name.StartsWith ("TIMES") ? "Times" : "Helvetica";
			style = XFontStyleEx.Regular;
			if (name.Contains ("BOLD"))
				style |= XFontStyleEx.Bold;
			if (name.Contains ("OBLIQUE") || name.Contains ("ITALIC"))
				style |= XFontStyleEx.Italic;
			SetSize (12);
		}

		internal XFont XFont { get; private set; }

		public void SetSize (double size)
		{
			// The standard PDF fonts are WinAnsi-encoded, as here.
			XFont = new XFont (family, size, style, XPdfFontOptions.WinAnsiDefault);
		}

		/// <summary>Width in points of the text in this font and size, as drawn: a character that
		/// WinAnsi lacks is drawn as '?'.</summary>
		public double StringWidth (string text)
		{
			if (string.IsNullOrEmpty (text))
				return 0;
			string drawn = PdfEncoders.WinAnsiEncoding.GetString (PdfEncoders.WinAnsiEncoding.GetBytes (text));
			lock (measure_lock) {
				measure_context ??= XGraphics.CreateMeasureContext (new XSize (1000, 1000), XGraphicsUnit.Point, XPageDirection.Downwards);
				return measure_context.MeasureString (drawn, XFont).Width;
			}
		}
	}
}
