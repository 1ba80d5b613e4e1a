using System;
using System.IO;
using System.Linq;
using Obrinex.Common.IO;

namespace Obrinex.ApoIdentCore
{
  /// <summary>
  /// Finds the configuration directory of a program version: &lt;user configuration
  /// directory&gt;/&lt;program name&gt;/&lt;version&gt; (~/.config or $XDG_CONFIG_HOME here, the
  /// roaming application data folder on Windows). The directory is created when missing.
  /// </summary>
  public class ConfigurationPathManager
  {
    public ConfigurationPathManager(string program_name, string version)
    {
      ConfigurationPath = GetPath(program_name, version);
      Directory.CreateDirectory(ConfigurationPath);
    }

    /// <summary>
    /// Copies the configuration of an older program version into a still empty configuration
    /// directory. The older directory is the one the environment variable names, if set.
    /// </summary>
    public void CopyConfigFromOldConfig(string old_program_name, string old_version, string old_config_dir_env)
    {
      string old_path = Environment.GetEnvironmentVariable(old_config_dir_env);

      if (string.IsNullOrEmpty(old_path))
        old_path = GetPath(old_program_name, old_version);

      if (!Directory.Exists(old_path) || Directory.EnumerateFileSystemEntries(ConfigurationPath).Any())
        return;

      Console.WriteLine("Copy configuration from {0} to {1}", old_path, ConfigurationPath);

      // A failed copy only costs the old settings; the program starts with a new configuration.
      try
      {
        FileIOHelper.CopyDirectory(old_path, ConfigurationPath);
      }
      catch (Exception e)
      {
        Console.WriteLine("Cannot copy old configuration: {0}", e.Message);
      }
    }

    static string GetPath(string program_name, string version)
    {
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), program_name, version);
    }

    public string ConfigurationPath { get; private set; }
  }
}
