/*
 * Defines the command-line switches, response keys and executable paths shared with the software
 * upgrader, plus helpers that read values from its text response. A response is searched line by
 * line for a key, and the text after the key becomes the value.
 */
using System;
using System.IO;
using System.Linq;
using Obrinex.Common.RegistryManagement;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCommon.SoftwareUpgrader
{
  public class UpgraderGlobalDefinitions
  {
    public const string PROGRAM_NAME          = "SoftwareUpgrader";
    public const string CALL_MODE_ARG         = "--mode";
    public const string CALL_INSTALL_TYPE_ARG = "--install-type";
    public const string CALL_DELAY_ARG        = "--delay";
    public const string CALL_LOCALE_ARG       = "--locale";
    public const string MUST_UPGRADE_VERSION_KEY = "<<MUST_UPGRADE_VERSION>>";
    /// <summary>
    /// Built from the enum member name; for example IdentModule gives
    /// "&lt;&lt;UPGRADE_IDENTMODULE&gt;&gt;".
    /// </summary>
    public static readonly string UPGRADE_APOIDENT_KEY = "<<UPGRADE_" + nameof(InstallationProjectType.NextStepApoIdent).ToUpper() + ">>";
    public static readonly string UPGRADE_IDENTMODULE_KEY = "<<UPGRADE_" + nameof(InstallationProjectType.IdentModule).ToUpper() + ">>";
    public static readonly string QUANTIFIERMODULE_KEY = "<<UPGRADE_" + nameof(InstallationProjectType.QuantifierModule).ToUpper() + ">>";
    public const string NO_VERSION = "NO_VERSION";

    public static bool MustUpgrade(string response)
    {
      // bool.Parse accepts "True" or "false" in any letter case; other text throws
      // FormatException.
      return bool.Parse(GetValue(response, MUST_UPGRADE_VERSION_KEY));
    }

    public static string GetInstalledVersion(string response, string project_key)
    {
      return GetValue(response, project_key);
    }

    public static bool IsValidVersion(string version)
    {
      return version != NO_VERSION;
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static string InstalledUpgraderFile
    {
      // Windows only, since the install path comes from the registry.
      get { return Path.Combine(MSRegistry.Create().ApoIdent.InstallPath, PROGRAM_NAME, "SoftwareUpgrader.exe"); }
    }

    public static string ExternalUpgraderFile
    {
      get { return Path.Combine(GlobalFiles.ApoIdentSoftwareUpggradeDir, "Program", "SoftwareUpgrader.exe"); }
    }

    private static string GetValue(string response, string key_word)
    {
     // Takes the first non-empty line containing the key and returns the last piece after
     // splitting on that key; e.g. "<<MUST_UPGRADE_VERSION>>True" yields "True". No matching line
     // makes First throw InvalidOperationException, and a line holding only the key makes Last
     // throw.
     return response.Split(new char[]{'\n', '\r'}, StringSplitOptions.RemoveEmptyEntries).Where(l=>l.Contains(key_word)).First().Split(key_word, StringSplitOptions.RemoveEmptyEntries).Last();
    }
  }
}
