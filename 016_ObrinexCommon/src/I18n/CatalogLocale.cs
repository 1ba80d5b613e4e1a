using System;
using System.Globalization;

namespace Obrinex.Common.I18n
{
	/// <summary>
	/// The language the program runs in.
	/// </summary>
	public static class CatalogLocale
	{
		public enum LocaleType
		{
			DE_DE,
			EnglishUS,
			PT_BR,
			NOT_AVAILABLE,
		}

		static string environment_language;

		/// <summary>
		/// Sets the language (a code such as "de", "en_US" or "C") that <see cref="LanguageName"/>
		/// and <see cref="GetLocaleType"/> report.
		/// </summary>
		public static void SetEnvironmentLanguage (string language)
		{
			environment_language = language;
		}

		/// <summary>
		/// The two-letter code of the language ("de", "en", "pt", ...), or "C" for the invariant
		/// language. It is taken from <see cref="SetEnvironmentLanguage"/>, else from the
		/// LANGUAGE variable, else from the current UI culture.
		/// </summary>
		public static string LanguageName {
			get {
				string language = environment_language;
				if (string.IsNullOrEmpty (language))
					language = Environment.GetEnvironmentVariable ("LANGUAGE")?.Split (':') [0];
				if (string.IsNullOrEmpty (language))
					language = CultureInfo.CurrentUICulture.Equals (CultureInfo.InvariantCulture) ? "C" : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
				return language.Length > 2 ? language.Substring (0, 2) : language;
			}
		}

		public static LocaleType GetLocaleType ()
		{
			switch (LanguageName) {
			case "de":
				return LocaleType.DE_DE;
			case "en":
				return LocaleType.EnglishUS;
			case "pt":
				return LocaleType.PT_BR;
			default:
				return LocaleType.NOT_AVAILABLE;
			}
		}
	}
}
