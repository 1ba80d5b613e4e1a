/*
 * Builds a zip export of the program's data on a background task and reports its progress through
 * static events. SaveDataBackup stores the export mode and day count in static fields and picks
 * the parts to pack. It raises ZippingFileCount once per spectra archive file that will be
 * included, ZippingProgress once per file the zip reports as added, and ZippingFinished at the
 * end, with ZippingFailed first if a step threw. Each Zip* step sets the zip's
 * AddToArchiveCondition before adding files, so the filter in force depends on call order.
 * Configuration skips .txt files, log data uses no filter, and spectra archives use the date
 * filter in ZipSpectraCondition, which reads the static fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using Obrinex.Unix;

using Obrinex.Common.IO;
using Obrinex.Common.LogWriter;

using Obrinex.AnalysisModule;

using Obrinex.ApoIdentCommon.ApoConfig;

using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.Remoting;

namespace Obrinex.ApoIdentCore
{
  public partial class AppControl
  {
    /// <summary>
    /// Selects what SaveDataBackup packs: Backup takes the configuration directory and the spectra
    /// archives, OnlyLogFiles takes the config file and the logs, and CustomerSupport takes the
    /// logs plus spectra archives limited to recent days.
    /// </summary>
    public enum ExportMode
    {
      Backup,
      OnlyLogFiles,
      CustomerSupport
    }

    /// <summary>
    /// Holds the exception that stopped a backup; it is assigned before ZippingFailed is raised so
    /// handlers can read it, and a later successful backup does not clear it.
    /// </summary>
    public Exception DataBackupException;

    public static event EventHandler ZippingProgress;

    /// <summary>
    /// Raised once per spectra archive file that ZipSpectraCondition accepts, before any spectra
    /// are zipped, so a listener can add up the expected total.
    /// </summary>
    public static event EventHandler ZippingFileCount;

    /// <summary>
    /// Raised after every backup attempt, success or failure, once the zip has been finished.
    /// </summary>
    public static event EventHandler ZippingFinished;

    public static event EventHandler ZippingFailed;

    /// <summary>
    /// Day window used by the CustomerSupport date filter. It is static because the static
    /// ZipSpectraCondition reads it, so it always holds the value of the latest SaveDataBackup
    /// call.
    /// </summary>
    private static int _number_of_days;

    private static ExportMode _export_mode;

    /// <summary>
    /// Returns at once, because the work runs in Task.Run. Example: CustomerSupport with
    /// number_of_days 0 is packed as OnlyLogFiles, so no spectra are included. With 7 days it packs
    /// the logs plus spectra stamped from midnight seven days before today.
    /// </summary>
    public void SaveDataBackup(string file_path, ExportMode export_mode, int number_of_days)
    {
      _number_of_days = number_of_days;
      _export_mode = export_mode;
      var export_mode_check = number_of_days == 0 && export_mode == ExportMode.CustomerSupport ? ExportMode.OnlyLogFiles : export_mode;
      var zip = new Zip(file_path, true);

      // Progress forwarding is attached before the task starts and detached in the finally block,
      // so each backup adds and removes exactly one subscription.
      zip.FileAdded += OnZippingProgressed;

      Task.Run(() =>
      {
        try
        {
          switch (export_mode_check)
          {
            case ExportMode.Backup:
              // Counting runs before any files are added, so every ZippingFileCount event arrives
              // before the first progress event of the spectra step.
              GetZipSpectraArchivesFileCount();
              ZipConfiguration(zip);
              ZipSpectraArchives(zip);
              break;

            case ExportMode.OnlyLogFiles:
              ZipLogData(zip);
              break;

            case ExportMode.CustomerSupport:
              GetZipSpectraArchivesFileCount();
              ZipLogData(zip);
              ZipSpectraArchives(zip);
              break;
          }
        }
        catch (Exception ex)
        {
          DataBackupException = ex;
          ZippingFailed?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
          // Finish also runs after a failure, so a partly filled archive is still closed before
          // ZippingFinished is raised.
          zip.FileAdded -= OnZippingProgressed;
          zip.Finish();
          ZippingFinished?.Invoke(this, EventArgs.Empty);
        }
      });
    }

    private void ZipConfiguration(Zip zip)
    {
      // Replaces any earlier filter, so configuration files ending in .txt are left out of the
      // configuration folder.
      zip.AddToArchiveCondition = (string file) => ZipCompleteConfigCondition(file);
      zip.Add(FileSystem.ConfigDir, Catalog.GetString(".Configurations"));
    }

    private void ZipLogData(Zip zip)
    {
      // Clears a filter left by an earlier step, so that no log file is dropped by it.
      zip.AddToArchiveCondition = null;

      if (File.Exists(FileSystem.ConfigFilePath))
      {
        zip.Add(FileSystem.ConfigFilePath);
      }

      // Local log files are added first, then the logs fetched from the analysis modules.
      ZipLogFiles(zip, false);
      ZipLogFiles(zip, true);
    }

    /// <summary>
    /// Gets a bundle into a fresh temporary directory: the local log writer's compressed logs when
    /// remoting is false, the analysis modules' logs when it is true. It unpacks the bundle there
    /// and adds every unpacked file except .zip files to the export. The temporary directory is
    /// deleted afterwards and a deletion error is ignored, but any other error goes to the caller.
    /// </summary>
    private void ZipLogFiles(Zip zip, bool remoting)
    {
      string tmp_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      
      try
      {
        Directory.CreateDirectory(tmp_dir);

        string server_data = Path.Combine(tmp_dir, "data.zip");

        if (!remoting)
          LogWriter.Current.CompressLogFiles(server_data, true);
        else
          ZipRemoteFiles(server_data);

        // ZipRemoteFiles swallows its own errors, so a missing data.zip means there is nothing to
        // add, not that the step failed.
        if (File.Exists(server_data))
        {
          Zip.Decompress(server_data, tmp_dir);

          System.Threading.Thread.Sleep(100);
          
          foreach (var file in Directory.GetFiles(tmp_dir))
          {
            // Skipping .zip leaves out the data.zip bundle itself.
            if (Path.GetExtension(file).ToLower() != ".zip")
            {
              zip.Add(file);
            }
          }
        }
      }
      finally
      {
        try
        {
          Directory.Delete(tmp_dir, true);
        }
        catch (Exception) { }
      }
    }

    /// <summary>
    /// Adds each profile's archive directory under a folder named "_" plus the profile name made
    /// file-name safe; for example, the report folders of profile "Main" land under "_Main".
    /// Profiles that share one archive directory are added once, under the name of whichever comes
    /// first in the dictionary. ToDictionary throws if two profiles have the same name.
    /// </summary>
    private void ZipSpectraArchives(Zip zip)
    {
      zip.AddToArchiveCondition = (string file) => ZipSpectraCondition(file);
      var profile_profile_path_map  = ProfileManager.AllProfiles.Values.ToDictionary(profile => profile.Name, profile => profile.ArchiveDirPath);
      var processed_archive_pathes = new HashSet<string>();

      foreach (var profile_name in profile_profile_path_map.Keys)
      {
        // HashSet.Add returns false for a directory that has already been added, which skips it.
        if (processed_archive_pathes.Add(profile_profile_path_map[profile_name]))
        {
          var archive_dir           = profile_profile_path_map[profile_name];

          if (Directory.Exists(archive_dir))
          {
            var archive_directory_name = "_" + profile_name.ConvertToValidFilename();
            
            // Report subdirectories are added first, then the files lying directly in the archive
            // directory, all with entry names relative to the profile folder.
            foreach (var report_directory in Directory.GetDirectories(archive_dir))
            {
              var report_directory_name = Path.Combine(archive_directory_name, Path.GetFileName(report_directory));
              zip.Add(report_directory, report_directory_name);
            }
            
            foreach (var archive_file in Directory.GetFiles(archive_dir))
            {
              var file_in_archive_name = Path.Combine(archive_directory_name, Path.GetFileName(archive_file));
              zip.Add(archive_file, file_in_archive_name);
            }
          }
        }
      }
    }

    /// <summary>
    /// Applies the same profile de-duplication as ZipSpectraArchives, but walks all subdirectories
    /// and only raises ZippingFileCount for each file the spectra filter accepts. It adds nothing
    /// to the zip.
    /// </summary>
    private void GetZipSpectraArchivesFileCount()
    {
      var profile_profile_path_map = ProfileManager.AllProfiles.Values.ToDictionary(profile => profile.Name, profile => profile.ArchiveDirPath);
      var processed_archive_pathes = new HashSet<string>();

      foreach (var profile_name in profile_profile_path_map.Keys)
      {
        if (processed_archive_pathes.Add(profile_profile_path_map[profile_name]))
        {
          var archive_dir = profile_profile_path_map[profile_name];

          if (Directory.Exists(archive_dir))
          {
            var files = Directory.GetFiles(archive_dir, "*", SearchOption.AllDirectories);

            foreach (string file in files)
            {
              if (ZipSpectraCondition(file))
              {
                ZippingFileCount?.Invoke(this, EventArgs.Empty);
              }
            }
          }
        }
      }
      System.Threading.Thread.Sleep(500);
    }

    /// <summary>
    /// Returns false only when a .pdf, .csv or .xml file name contains a yyyy-MM-dd_HH-mm-ss
    /// timestamp earlier than the cutoff; every other file is accepted. The extension comparison
    /// ignores case because of ToLower.
    /// </summary>
    private static bool ZipSpectraCondition(string file)
    {
      var result = true;

      if (Path.GetExtension(file).ToLower() == ".pdf" ||
          Path.GetExtension(file).ToLower() == ".csv" ||
          Path.GetExtension(file).ToLower() == ".xml")

      {
        var date_pattern = @"[0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9]_[0-9][0-9]-[0-9][0-9]-[0-9][0-9]";
        var regExp = new Regex(date_pattern);
        var match = regExp.Match(Path.GetFileName(file));
        result = match.Success;

        if (result)
        {
          // Outside CustomerSupport, days is -1 and the cutoff stays at DateTime.MinValue, so no
          // file is excluded by date.
          var days = _export_mode == ExportMode.CustomerSupport ? _number_of_days : -1;
          var from = DateTime.MinValue;

          if (days != -1)
          {
            var now = DateTime.Now;
            // The cutoff is midnight at the start of today minus days. With days = 7, a file
            // stamped six days ago at any hour passes and one stamped eight days ago is dropped.
            from = new DateTime(now.Year, now.Month, now.Day).AddDays(-days);
          }

          // The regex only checks for digits, so an impossible value such as month 13 makes
          // ParseExact throw. That error ends the backup through the catch in SaveDataBackup.
          var file_name = DateTime.ParseExact(match.Value, "yyyy-MM-dd_HH-mm-ss", null);
          if (file_name < from)
          {
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Accepts every file except those ending in .txt; each rejected path is printed to the
    /// console.
    /// </summary>
    private bool ZipCompleteConfigCondition(string file)
    {
      var result = true;
      var extension = Path.GetExtension(file).ToLower();

      if (extension == ".txt")
      {
        Console.WriteLine(file);
        result = false;
      }

      return result;
    }

    /// <summary>
    /// Writes a zip at zip_file holding the log files fetched from each available analysis module,
    /// identification first and then quantification. Each entry that is not null is written into
    /// the zip's directory under its key name and then added to the zip. A failure for one module
    /// skips only that module and any other failure is ignored, so the caller detects success by
    /// checking whether the file exists.
    /// </summary>
    private void ZipRemoteFiles(string zip_file)
    {
      try
      {
        var tmp_dir = Path.GetDirectoryName(zip_file);
        var zip = new Zip(zip_file, true);

        var analysis_types = new List<AnalysisType>();
        if (GlobalStates.IsIdentModuleAvailable)
        {
          analysis_types.Add(AnalysisType.Identification);
        }
        if (GlobalStates.IsQuantifierModuleAvailable)
        {
          analysis_types.Add(AnalysisType.Quantification);
        }

        foreach (var at in analysis_types)
        {
          try
          {
            var log_files = SubstanceManager.GetLogFiles(at);

            foreach (var name in log_files.Keys)
            {
              var data = log_files[name];

              if (data != null)
              {
                var file      = Path.Combine(tmp_dir, name);
                data.ToFile(file);
                zip.Add(new FileInfo(file));
              }
            }
          }
          catch { }
        }

        zip.Finish();
      }
      catch { }
    }

    /// <summary>
    /// Turns each file-added notice from the zip into one ZippingProgress event for the GUI.
    /// </summary>
    private void OnZippingProgressed(object sender, EventArgs e)
    {
      Console.WriteLine("File added to zip archives.");
      ZippingProgress?.Invoke(this, EventArgs.Empty);
    }
  }
}
