using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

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

		/// <summary>
		/// The Gtk.Builder UI file embedded as <paramref name="resource_name"/> in the calling
		/// assembly, with its translatable texts translated.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public static Stream GetUiResourceStream (string resource_name)
		{
			XDocument ui;
			using (Stream stream = Assembly.GetCallingAssembly ().GetManifestResourceStream (resource_name))
				ui = XDocument.Load (stream);
			foreach (XElement element in ui.Descendants ().Where (e => (string) e.Attribute ("translatable") == "yes"))
				element.Value = GetString (element.Value);
			var result = new MemoryStream ();
			ui.Save (result);
			result.Position = 0;
			return result;
		}
	}
}
