/*
 * Builds service-center links. For German reports the link carries the UI locale, the major.minor
 * program version and a referrer id. For US and Brazilian reports it is a fixed distributor
 * address, and any other country throws. IsOnlineHelpAvailable tests a country by building its
 * help-menu link and catching that exception.
 */
using System;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.Common.I18n;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Misc
{
  public class UriManager
  {
    public UriManager(CatalogLocale.LocaleType locale)
    {
      Locale = locale;
      var split = ApoIdentInfo.FullVersion.Split('.');
      Version = split[0];
      Version += "." + split[1];
    }

    public bool IsOnlineHelpAvailable(ReportCountryType for_country)
    {
      try
      {
        _ = OnlineHelp(UriReferrerId.HelpMenu, false, for_country);
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }

    public string OnlineHelp(UriReferrerId referrer_id, bool mask_ampersand, ReportCountryType for_country)
    {
      return for_country switch
      {
        ReportCountryType.Germany => OnlineHelp(referrer_id, mask_ampersand),

        ReportCountryType.Usa => "https://www.distributor-us.example",

        ReportCountryType.Brazil => "https://www.distributor-br.example/products/apo-ident/",

        _ => throw new Exception(string.Format(Catalog.GetString("No Service Center available for country {0}."), for_country)),
      };
    }

    private string OnlineHelp(UriReferrerId referrer_id, bool mask_ampersand)
    {
      // Placeholder {3} is the separator between query parameters and fills both joins.
      const string base_url = "https://www.apo-ident.example/servicecenter?locale={0}{3}version={1}{3}referrer_id={2}";
      // "&amp;" is used when the link is embedded in markup, where a bare ampersand would be read
      // as an entity start.
      object[] args = [Locale, Version, referrer_id.ToString(), mask_ampersand ? "&amp;" : "&"];
      return string.Format(base_url, args);
    }

    private string Version { get; set; }

    private CatalogLocale.LocaleType Locale { get; set; }
  }
}
