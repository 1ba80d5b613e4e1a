using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Obrinex.AnalysisModule;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.SoftwareUpgrader;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.Common.I18n;
using Obrinex.GuiExtensions.Dialog;
using Catalog = Obrinex.Unix.Catalog;

namespace Obrinex.ApoIdentCore.SoftwareUpgrade
{
  /// <summary>
  /// Looks for upgrades of Apo-Ident and its modules through the SoftwareUpgrader program and
  /// installs them. The installed upgrader first refreshes its copy in the upgrade directory; that
  /// copy does the rest, so it can replace the installation.
  /// </summary>
  [SupportedOSPlatform("windows")]
  public class SoftwareUpgradeWindows
  {
    public event ApoUpdateHandler UpdateGuiNeeded;

    public SoftwareUpgradeWindows(SoftwareUpgradeSettings settings)
    {
      Settings = settings;
    }

    /// <summary>
    /// Runs in the background. At program start it runs only when searching automatically and
    /// holds back upgrades younger than the delay, and stays silent when there is nothing to
    /// install; from the menu it reports every outcome.
    /// </summary>
    public void ShowAndInstallUpgrades(bool is_program_start)
    {
      if (is_program_start && !Settings.SearchAutomatically)
        return;

      DelayInDays = is_program_start ? (uint)Math.Max(Settings.DelayInDays, 0) : 0;

      Task.Run(() =>
      {
        try
        {
          if (UpgraderGlobalDefinitions.MustUpgrade(RunUpgrader(UpgraderGlobalDefinitions.InstalledUpgraderFile, UpgradeExecutionMode.CheckForNewerVersion)))
            RunUpgrader(UpgraderGlobalDefinitions.InstalledUpgraderFile, UpgradeExecutionMode.CopyNewerVersion);

          RunUpgrader(UpgraderGlobalDefinitions.ExternalUpgraderFile, UpgradeExecutionMode.DownloadUpgrades);
          string response = RunUpgrader(UpgraderGlobalDefinitions.ExternalUpgraderFile, UpgradeExecutionMode.LookForUpgrades);

          var upgrades = new[]
          {
            (ApoIdentInfo.NAME, UpgraderGlobalDefinitions.UPGRADE_APOIDENT_KEY),
            (AnalysisType.Identification.GetProductName(), UpgraderGlobalDefinitions.UPGRADE_IDENTMODULE_KEY),
            (AnalysisType.Quantification.GetProductName(), UpgraderGlobalDefinitions.QUANTIFIERMODULE_KEY)
          }
          .Select(p => (name: p.Item1, version: UpgraderGlobalDefinitions.GetInstalledVersion(response, p.Item2)))
          .Where(p => UpgraderGlobalDefinitions.IsValidVersion(p.version))
          .Select(p => p.name + " " + p.version)
          .ToList();

          Settings.CanUpgrade = upgrades.Count > 0;

          var arg = new UpdateArgs();
          arg.DialogArgs.Title = Catalog.GetString("Software Upgrade");

          if (Settings.CanUpgrade)
          {
            arg.DialogArgs.StandardDialogType = StandardDialogType.QuestionCheckForUpdate;
            arg.DialogArgs.ApoDialogType = ApoDialogType.RemindForUpdate;
            arg.DialogArgs.Message = string.Format(Catalog.GetString("These upgrades are available:\n\n{0}\n\nInstall them now? Apo-Ident will be closed."), string.Join("\n", upgrades));
          }
          else if (!is_program_start)
          {
            arg.DialogArgs.StandardDialogType = StandardDialogType.InfoDialog;
            arg.DialogArgs.Message = Catalog.GetString("No upgrades are available.");
          }
          else
            return;

          UpdateGuiNeeded?.Invoke(arg);
        }
        catch (Exception e)
        {
          Console.WriteLine("Software upgrade check failed: {0}", e);

          if (is_program_start)
            return;

          var arg = new UpdateArgs();
          arg.DialogArgs.StandardDialogType = StandardDialogType.ErrorDialog;
          arg.DialogArgs.Message = string.Format(Catalog.GetString("Can not check software upgrades: {0}"), e.Message);
          arg.DialogArgs.Exception = e;
          UpdateGuiNeeded?.Invoke(arg);
        }
      });
    }

    /// <summary>
    /// Starts the installation of the upgrades found last and returns at once, so the program can
    /// quit before the installer replaces it.
    /// </summary>
    public void InstallUpgrades()
    {
      if (Settings.CanUpgrade)
        StartUpgrader(UpgraderGlobalDefinitions.ExternalUpgraderFile, UpgradeExecutionMode.InstallUpgrades, false);
    }

    /// <summary>
    /// Runs the upgrader to its end and returns what it wrote.
    /// </summary>
    string RunUpgrader(string file, UpgradeExecutionMode mode)
    {
      using Process process = StartUpgrader(file, mode, true);
      string output = process.StandardOutput.ReadToEnd();
      process.WaitForExit();

      if (process.ExitCode != 0)
        throw new Exception(string.Format(Catalog.GetString("{0} --mode {1} exited with {2}."), Path.GetFileName(file), mode, process.ExitCode));

      return output;
    }

    Process StartUpgrader(string file, UpgradeExecutionMode mode, bool read_output)
    {
      var process = new Process();
      process.StartInfo.FileName = file;
      process.StartInfo.ArgumentList.Add(UpgraderGlobalDefinitions.CALL_MODE_ARG);
      process.StartInfo.ArgumentList.Add(mode.ToString());
      process.StartInfo.ArgumentList.Add(UpgraderGlobalDefinitions.CALL_DELAY_ARG);
      process.StartInfo.ArgumentList.Add(DelayInDays.ToString());

      // Without a known language the upgrader takes its own default.
      var locale = CatalogLocale.GetLocaleType();
      if (locale != CatalogLocale.LocaleType.NOT_AVAILABLE)
      {
        process.StartInfo.ArgumentList.Add(UpgraderGlobalDefinitions.CALL_LOCALE_ARG);
        process.StartInfo.ArgumentList.Add(locale.ToString());
      }

      process.StartInfo.CreateNoWindow = true;
      process.StartInfo.UseShellExecute = false;
      process.StartInfo.RedirectStandardOutput = read_output;

      process.Start();
      return process;
    }

    SoftwareUpgradeSettings Settings { get; set; }

    /// <summary>
    /// The delay of the last check; the installation uses the same.
    /// </summary>
    uint DelayInDays { get; set; }
  }
}
