using System;
using System.Globalization;
using System.IO;

namespace Obrinex.Unix
{
	/// <summary>
	/// Gettext-style translation lookup. <see cref="Init"/> loads the catalogue
	/// <c>locale_dir/&lt;language&gt;/LC_MESSAGES/&lt;domain&gt;.mo</c> of the current UI culture;
	/// where none is installed, <see cref="GetString"/> returns the given text.
	/// </summary>
	public static class Catalog
	{
		static NGettext.ICatalog catalog;

		public static void Init (string domain, string locale_dir)
		{
			string dir = Path.IsPathRooted (locale_dir) ? locale_dir : Path.Combine (AppContext.BaseDirectory, locale_dir);
			CultureInfo culture = CultureInfo.CurrentUICulture;
			foreach (string name in new [] { culture.Name.Replace ('-', '_'), culture.TwoLetterISOLanguageName }) {
				if (File.Exists (Path.Combine (dir, name, "LC_MESSAGES", domain + ".mo"))) {
					catalog = new NGettext.Catalog (domain, dir, culture);
					return;
				}
			}
			catalog = null;
		}

		public static string GetString (string text)
		{
			if (catalog == null || string.IsNullOrEmpty (text))
				return text;
			return catalog.GetString (text);
		}

		public static string GetPluralString (string text, string plural_text, int n)
		{
			if (catalog == null)
				return n == 1 ? text : plural_text;
			return catalog.GetPluralString (text, plural_text, n);
		}
	}
}
