// Part of the PDFjet.NET stand-in: tells PDFsharp where the fonts for Helvetica, Times and Courier
// are, namely Debian's fonts-liberation (Liberation Sans, Serif and Mono share their metrics).
using System.IO;
using PdfSharp.Fonts;

namespace PDFjet.NET
{
	class LiberationFontResolver : IFontResolver
	{
		const string FontDirectory = "/usr/share/fonts/truetype/liberation";

		internal static void Install ()
		{
			if (GlobalFontSettings.FontResolver == null && Directory.Exists (FontDirectory))
				GlobalFontSettings.FontResolver = new LiberationFontResolver ();
		}

		public FontResolverInfo ResolveTypeface (string family_name, bool bold, bool italic)
		{
			string face = family_name.ToLowerInvariant () switch {
				"courier" or "courier new" or "liberation mono" => "LiberationMono",
				"times" or "times new roman" or "liberation serif" => "LiberationSerif",
				_ => "LiberationSans",
			};
			string suffix = bold && italic ? "BoldItalic" : bold ? "Bold" : italic ? "Italic" : "Regular";
			return new FontResolverInfo (face + "-" + suffix);
		}

		public byte[] GetFont (string face_name)
		{
			return File.ReadAllBytes (System.IO.Path.Combine (FontDirectory, face_name + ".ttf"));
		}
	}
}
