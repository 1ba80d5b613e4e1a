using Obrinex.Unix;

namespace Obrinex.Common.I18n
{
	public static class I18NCreator
	{
		/// <summary>
		/// Loads the translations of <paramref name="domain"/> from the "locale" folder beside the
		/// program. With <paramref name="from_environment"/>, the language is first taken from the
		/// LANGUAGE variable.
		/// </summary>
		public static void Init (string domain, bool from_environment)
		{
			if (from_environment)
				CatalogLocale.SetEnvironmentLanguage (System.Environment.GetEnvironmentVariable ("LANGUAGE"));
			Catalog.Init (domain, "locale");
		}
	}
}
