/*
 * Chooses report countries for the current application language. Each ReportCountryType has a
 * string value split on '_' into language, currency and, for the language's default country, a
 * third part. Only countries whose language part equals CatalogLocale.LanguageName are offered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.Common;
using Obrinex.Common.I18n;

namespace Obrinex.ApoIdentCommon.ApoConfig.Internationalization;

public static class I18n
{
	public static ReportCountryType GetCountrySpecificReportCountry(ReportCountryType report_country)
	{
		// A country outside the current language's list is replaced by that language's default.
		if (!GetReportCountries().Contains(report_country))
		{
			return GetDefaultReportCountry();
		}

		return report_country;
	}

	public static List<string> GetOrderedReportCountryNames()
	{
		List<string> countries = GetReportCountries().Select(GetReportCountryName).ToList();
		// The names are sorted alphabetically, while GetCurrencyNames keeps enum order, so indexes
		// in the two lists need not line up.
		return countries.Order().ToList();
	}

	public static ReportCountryType GetDefaultReportCountry()
	{
		// The first country with three info parts is the default. When there is none, Usa is
		// returned even if it does not belong to the current language.
		foreach (ReportCountryType report_country in GetReportCountries().Where(IsDefaultLanguage))
		{
			return report_country;
		}

		Console.WriteLine($"There is no definition of a default ReportCountryTypes for language {ApplicationLanguageName}.");
		Console.WriteLine($"Setting ReportCountryType to {ReportCountryType.Usa}.");

		return ReportCountryType.Usa;
	}


	public static List<string> GetCurrencyNames()
	{
		return GetReportCountries().Select(GetCurrency).ToList();
	}

	public static string GetReportCountryName(ReportCountryType report_country)
	{
		return report_country.xGetI18nString(false);
	}

	public static List<ReportCountryType> GetReportCountries()
	{
		return ((ReportCountryType[])Enum.GetValues(typeof(ReportCountryType))).Where(r => GetLanguage(r) == ApplicationLanguageName).ToList();
	}

	private static string GetLanguage(ReportCountryType report_country)
	{
		return GetInfos(report_country)[0];
	}

	public static string GetCurrency(ReportCountryType report_country)
	{
		return GetInfos(report_country)[1];
	}

	private static bool IsDefaultLanguage(ReportCountryType report_country)
	{
		return GetInfos(report_country).Length == 3;
	}


	/// <summary>
	/// For an info string shaped like "lang_CUR_x", index 0 is the language, index 1 the currency,
	/// and a length of 3 marks the default.
	/// </summary>
	private static string[] GetInfos(ReportCountryType report_country)
	{
		StringEnum enum_info = new(typeof(ReportCountryType));
		string info_text = enum_info.GetStringValue(report_country.ToString());
		return info_text.Split('_');
	}

	private static string ApplicationLanguageName
	{
		get
		{
			if (CatalogLocale.LanguageName == "C")
			{
				return "C";
			}

			return CatalogLocale.LanguageName;
		}
	}
}
