/*
 * Reads installed product details from the Windows registry through MSRegistry and picks the
 * registry section by installation project type. Each method creates a fresh MSRegistry on every
 * call.
 */
using Obrinex.Common.I18n;
using Obrinex.Common.RegistryManagement;
using Obrinex.ApoIdentCommon.SoftwareUpgrader;
using System.Runtime.Versioning;

namespace SoftwareUpgrader
{
   public class VersionSearcher
   {
      public const string NOT_AVAILABLE = "NOT_AVAILABLE";



      [SupportedOSPlatform("windows")]
      public string GetFullVersion(InstallationProjectType type)
      {
         MSRegistry msr = MSRegistry.Create();

         string? value = null;

         switch (type)
         {
            case InstallationProjectType.NextStepApoIdent:
               value = msr.ApoIdent.FullVersion;
               break;

            case InstallationProjectType.IdentModule:
               value = msr.IdentModule.FullVersion;
               break;

            case InstallationProjectType.QuantifierModule:
               value = msr.QuantifierModule.FullVersion;
               break;
         }

         // Types without a case and registry values that are null or empty both come back as
         // NOT_AVAILABLE, so callers never get null.
         if (string.IsNullOrEmpty(value))
            value = NOT_AVAILABLE;

         return value;
      }


      [SupportedOSPlatform("windows")]
      public CatalogLocale.LocaleType GetModuleLocale(InstallationProjectType type)
      {
         MSRegistry msr = MSRegistry.Create();

         // Only the two modules carry a locale, so other types, including NextStepApoIdent, get
         // the enum's default value.
         return type switch
         {
            InstallationProjectType.IdentModule => msr.IdentModule.Locale,
            InstallationProjectType.QuantifierModule => msr.QuantifierModule.Locale,
            _ => default
         };
      }



   }
}
