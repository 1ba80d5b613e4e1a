/*
 * Drives one upgrade run, chosen by the upgrade mode in the parsed arguments. It can check for or
 * copy a newer upgrader, list upgrades from files already downloaded, download new packages with
 * curl, or run downloaded installers. Every mode except the two version-upgrader ones first logs
 * the start state and checks that the main product is installed. It then fills three LookupUnit
 * properties, one each for the main product, the ident module and the quantifier module, either
 * from a curl header lookup or from files in the locale download folder. The download and install
 * steps read only those units. All console output goes to the log file, because the constructor
 * redirects Console.
 */
using Obrinex.Common.I18n;
using Obrinex.Common.LogWriter;
using Obrinex.ApoIdentCommon.SoftwareUpgrader;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;


namespace SoftwareUpgrader
{
   public class Upgrader
   {


      /// <summary>
      /// Stores the arguments before Initialize, because Initialize reads the working directory and
      /// log file from Options.
      /// </summary>
      public Upgrader(Args args)
      {
         Options = args;

         Initialize();
      }



      /// <summary>
      /// Runs once per instance. It creates the working directory if needed and marks it hidden. It
      /// then sends Console output to a LogWriter on the log file, so every Console.WriteLine after
      /// this, including the key lines from WriteInstallableDownloads, lands in that log instead of
      /// the console.
      /// </summary>
      void Initialize()
      {
         if (!Directory.Exists(Options.WorkingDir))
         {
            DirectoryInfo info = Directory.CreateDirectory(Options.WorkingDir);
            info.Attributes = FileAttributes.Hidden;
         }


         LogWriter log_writer = new(Options.LogFile, 1);
         Console.SetOut(log_writer);
      }


      [SupportedOSPlatform("windows")]
      void SearchInstalledVersions()
      {
         // VersionSearcher is created only by ShowInitialState, and ShowInitialState calls this
         // method last, so the assert holds on that path.
         Trace.Assert(VersionSearcher != null, "this.VersionSearcher != null");

         AddLine();

         Console.WriteLine("\n\nRead installed versions ...\n");
         Console.WriteLine("Apo-Ident-Version:        {0}", VersionSearcher.GetFullVersion(InstallationProjectType.NextStepApoIdent));
         Console.WriteLine("IdentModule-Version:      {0}", VersionSearcher.GetFullVersion(InstallationProjectType.IdentModule));
         Console.WriteLine("IdentModule-Locale:       {0}", VersionSearcher.GetModuleLocale(InstallationProjectType.IdentModule));
         Console.WriteLine("QuantifierModule-Version: {0}", VersionSearcher.GetFullVersion(InstallationProjectType.QuantifierModule));
         Console.WriteLine("QuantifierModule-Locale:  {0}", VersionSearcher.GetModuleLocale(InstallationProjectType.QuantifierModule));

         AddLine();
         Console.WriteLine();
         Console.WriteLine();
      }



      [SupportedOSPlatform("windows")]
      public void Start()
      {
         // UpgradeMode must be set: a null value throws here through Nullable.Value. A mode not
         // listed in the switch does nothing.
         switch (Options.UpgradeMode!.Value)
         {
            case UpgradeExecutionMode.CheckForNewerVersion:
               VersionUpgrader upgrader1 = new();
               upgrader1.CheckForUpgrade();
               break;

            case UpgradeExecutionMode.CopyNewerVersion:
               VersionUpgrader upgrader2 = new();
               upgrader2.Copy();
               break;

            case UpgradeExecutionMode.LookForUpgrades:
               // ShowInitialState must run first in the three remaining modes, because it creates
               // the VersionSearcher and LinkManager that the later steps assert on.
               ShowInitialState();
               ShowAvailableUpgrades();
               break;

            case UpgradeExecutionMode.DownloadUpgrades:
               ShowInitialState();
               // The download mode fills the units from a live header lookup, while the look and
               // install modes fill them from files already on disk via ShowAvailableUpgrades.
               Lookup();
               DownLoad();
               break;

            case UpgradeExecutionMode.InstallUpgrades:
               ShowInitialState();
               // Install relies on the CanInstall flags that ShowAvailableUpgrades computes
               // through CheckUpgrades.
               ShowAvailableUpgrades();
               Install();
               break;

         }
      }



      [SupportedOSPlatform("windows")]
      void CheckData()
      {
         Trace.Assert(VersionSearcher != null, "this.VersionSearcher != null");

         // The exception is not caught anywhere in this class, so a missing main product ends
         // Start before any lookup, download or install.
         if (VersionSearcher.GetFullVersion(InstallationProjectType.NextStepApoIdent) == VersionSearcher.NOT_AVAILABLE)
            throw new Exception("NextStep Apo-Ident seems to be not installed or version is older than 2.4.");
      }




      [SupportedOSPlatform("windows")]
      void ShowInitialState()
      {
         // Each call replaces both helpers. LinkManager takes the locale from the arguments, cast
         // to the catalog locale enum.
         VersionSearcher = new VersionSearcher();
         LinkManager = new LinkManager((CatalogLocale.LocaleType)Options.LocaleType);


         Console.WriteLine("Initialize upgrader ...");
         Console.WriteLine("Version: {0}", Version);
         Console.WriteLine("Call: {0}", string.Join(" ", Options.AllArgs));
         Console.WriteLine("Is TestMode:             {0}", LinkManager.IsTestMode);
         Console.WriteLine("Working directory:       {0}", Options.WorkingDir);
         Console.WriteLine("Log-File:                {0}", Options.LogFile);
         // LocaleType and DelayInDays must be set here, because .Value throws on a null nullable.
         Console.WriteLine("Locale type:             {0}", Options.LocaleType.Value);
         Console.WriteLine("Delay in days + offset:  {0}", Options.DelayInDays.Value);

         CheckData();
         SearchInstalledVersions();
      }


      /// <summary>
      /// Falls back to "unknown" when there is no entry assembly, name or version.
      /// </summary>
      string Version => Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString() ?? "unknown";


      string GetFullDownloadDirectoryName(CatalogLocale.LocaleType locale)
      {
         // All units that share a locale share one folder, so only each unit's FileRegex keeps
         // their files apart. For example, WorkingDir "C:\w" and a locale member named X give
         // "C:\w\X".
         string value = Path.Combine(Options.WorkingDir, locale.ToString());

         return value;
      }



      /// <summary>
      /// Lists only the top level of the locale folder and keeps the files whose names match the
      /// unit's FileRegex. It returns an empty list, not an exception, when the folder does not
      /// exist yet.
      /// </summary>
      List<FileInfo> GetDownloadFiles(LookupUnit lookup_unit)
      {
         DirectoryInfo directory_info = new(GetFullDownloadDirectoryName(lookup_unit.ProjectLocale));

         if (!directory_info.Exists)
            return [];


         List<FileInfo> list = [];

         Trace.Assert(lookup_unit.FileRegex != null, "lookup_unit.FileRegex != null");

         foreach (FileInfo file_info in directory_info.GetFiles())
         {
            if (lookup_unit.FileRegex.Match(file_info.Name).Success)
               list.Add(file_info);
         }

         return list;
      }


      public static void AddLine()
      {
         Console.WriteLine("============================================");
      }


      /// <summary>
      /// Set once in the constructor. The other properties start null and are filled by the mode
      /// steps.
      /// </summary>
      Args Options { get; set; }
      VersionSearcher? VersionSearcher { get; set; }


      LinkManager? LinkManager {get; set;}

      /// <summary>
      /// The three units are replaced on every Lookup or ShowAvailableUpgrades call, and DownLoad,
      /// Install and the check methods assert that they were set first.
      /// </summary>
      LookupUnit? ApoIdentLookupUnit { get; set; } 
      LookupUnit? IdentModuleLookupUnit { get; set; }
      LookupUnit? QuantifierModuleLookopUnit { get; set; }



      // =====================================================================
      //
      // Download
      //
      // =====================================================================

      void DownLoad()
      {
         // These units come from Lookup, which Start calls just before this in the download mode.
         Trace.Assert(ApoIdentLookupUnit != null, "this.ApoIdentLookupUnit != null");
         Trace.Assert(IdentModuleLookupUnit != null, "this.IdentModuleLookupUnit != null");
         Trace.Assert(QuantifierModuleLookopUnit != null, "this.QuantifierModuleLookopUnit != null");


         DownloadFile(ApoIdentLookupUnit);
         DownloadFile(IdentModuleLookupUnit);
         DownloadFile(QuantifierModuleLookopUnit);
      }



      /// <summary>
      /// Runs the three steps as a chain, and each step runs only if the one before it returned
      /// true. A unit that cannot download still passes through, because each step returns early on
      /// CanDownload.
      /// </summary>
      void DownloadFile(LookupUnit lookup_unit)
      {
         if ( DeleteOldFiles(lookup_unit) )
            if ( StartDownLoadProcess(lookup_unit) )
               MoveDownloadFile(lookup_unit);
      }




      /// <summary>
      /// Deletes every matching file in the locale folder except one that IsDownloadFile accepts.
      /// Keeping that file lets StartDownLoadProcess skip a finished download. Any exception stops
      /// the loop, possibly after some deletions, and returns false, which cancels this unit's
      /// download.
      /// </summary>
      bool DeleteOldFiles(LookupUnit lookup_unit)
      {
         try
         {
            if (!lookup_unit.CanDownload)
               return true;

            Console.WriteLine("Delete old download files ({0}) ...", lookup_unit.ProjectType);

            foreach (FileInfo download_file in GetDownloadFiles(lookup_unit))
            {
               if (lookup_unit.IsDownloadFile(download_file))
                  continue;

               Console.WriteLine("Delete,{0}", download_file);
               download_file.Delete();

            }

            return true;
         }
         catch (Exception e)
         {
            Console.WriteLine("Cannot delete old download files: {0}", e);

            return false;
         }

      }



      bool StartDownLoadProcess(LookupUnit lookup_unit)
      {
         try
         {
            if (!lookup_unit.CanDownload)
               return true;

            // Returning true here still lets MoveDownloadFile run, but MoveDownloadFile makes the
            // same check and returns at once.
            if (FileExists(lookup_unit))
            {
               Console.WriteLine("File is already downloaded.");

               return true;
            }


            Console.WriteLine("Start downloading ({0}) ...", lookup_unit.ProjectType);


            // curl writes the temp file relative to this directory, so the directory must exist
            // before the process starts.
            string working_directory = GetFullDownloadDirectoryName(lookup_unit.ProjectLocale);

            if (!Directory.Exists(working_directory))
               _ = Directory.CreateDirectory(working_directory);


            Process process = new();


            process.StartInfo.FileName = "curl";

            // "-L" makes curl follow redirects. "--output" writes the body to the unit's temp file
            // name, not to stdout.
            process.StartInfo.ArgumentList.Add("-L");
            process.StartInfo.ArgumentList.Add(lookup_unit.Url!);
            process.StartInfo.ArgumentList.Add("--output");
            process.StartInfo.ArgumentList.Add(lookup_unit.TempFileName!);

            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.WorkingDirectory = working_directory;

            Console.WriteLine(string.Join(" ", process.StartInfo.ArgumentList));

            _ = process.Start();

            // The wait is synchronous, so a slow download blocks the whole run.
            process.WaitForExit();

            // A non-zero curl exit is turned into an exception, so the catch below logs it and
            // returns false. That false stops MoveDownloadFile.
            if (process.ExitCode != 0)
               throw new Exception(string.Format("Exited with {0}", process.ExitCode));

            return true;
         }
         catch (Exception e)
         {
            Console.WriteLine("Download failed: {0}", e);

            return false;
         }
      }



      /// <summary>
      /// Promotes the temp file to the final file name only if its size equals the unit's
      /// FileLength. It then sets the creation time to the unit's PublisherDate. Failures are only
      /// logged, and nothing tells the caller.
      /// </summary>
      void MoveDownloadFile(LookupUnit lookup_unit)
      {
         try
         {
            if (!lookup_unit.CanDownload)
               return;

            if (FileExists(lookup_unit))
               return;


            Console.WriteLine("Moving file ({0}) ...", lookup_unit.ProjectType);

            string file_directory = GetFullDownloadDirectoryName(lookup_unit.ProjectLocale);

            // TempFileName is resolved against the same locale folder that curl used as its
            // working directory.
            FileInfo temp_fileinfo = new(Path.Combine(file_directory, lookup_unit.TempFileName));

            if (temp_fileinfo.Length != lookup_unit.FileLength)
               throw new Exception("Temp file does not have the correct length.");


            FileInfo download_fileinfo = new(Path.Combine(file_directory, lookup_unit.FileName!));

            File.Move(temp_fileinfo.FullName, download_fileinfo.FullName);
            // The timestamp is set after the move, on the final path.
            download_fileinfo.CreationTime = lookup_unit.PublisherDate;

            Console.WriteLine("Moved to: " + download_fileinfo.FullName);
         }
         catch (Exception e)
         {
            Console.WriteLine("Moving file failed: {0}", e);
         }
      }

      /// <summary>
      /// Any exception while building the path or checking the file counts as not downloaded.
      /// </summary>
      bool FileExists(LookupUnit lookup_unit)
      {
         try
         {
            FileInfo download_fileinfo = new(Path.Combine(GetFullDownloadDirectoryName(lookup_unit.ProjectLocale), lookup_unit.FileName!));
            return lookup_unit.IsDownloadFile(download_fileinfo);
         }
         catch (Exception){}

         return false;
      }



      // =====================================================================
      //
      // Install
      //
      // =====================================================================

      void Install()
      {
         // InstallProjectType must be set. It picks which single product this process installs,
         // and the other products are handed to a restarted process.
         Console.WriteLine("Install-type: {0}", Options.InstallProjectType.Value);


         // Each later step runs only while this stays true, so a failed installer stops the chain.
         bool was_success = true;


         Trace.Assert(ApoIdentLookupUnit != null, "this.ApoIdentLookupUnit != null");


         if (ApoIdentLookupUnit.CanInstall &&
            (InstallationProjectType)Options.InstallProjectType == InstallationProjectType.NextStepApoIdent)
         {
            Console.WriteLine("Install NextStep Apo-Ident ...");

            was_success = StartInstallProcess(ApoIdentLookupUnit);
         }


         Trace.Assert(IdentModuleLookupUnit != null, "this.IdentModuleLookupUnit != null");

         // With install type NextStepApoIdent, the ident module is not installed here: a new
         // upgrader process is started for it and this one returns. Example: with all three
         // installable, this run installs the main product and restarts with IdentModule. That run
         // installs the ident module and restarts with QuantifierModule, which installs the last
         // one.
         if (was_success && IdentModuleLookupUnit.CanInstall)
         {
            if ((InstallationProjectType)Options.InstallProjectType == InstallationProjectType.NextStepApoIdent)
            {
               RestartProcess(InstallationProjectType.IdentModule);

               return;
            }
            else if ((InstallationProjectType)Options.InstallProjectType == InstallationProjectType.IdentModule)
            {
               Console.WriteLine("Install IdentMpdule ...");

               was_success = StartInstallProcess(IdentModuleLookupUnit);
            }
         }


         Trace.Assert(QuantifierModuleLookopUnit != null, "this.QuantifierModuleLookopUnit != null");

         // This block is reached only when the ident step did not restart. That happens, for
         // example, with type NextStepApoIdent when the ident module cannot install, so the
         // quantifier module is then handed on directly.
         if (was_success && QuantifierModuleLookopUnit.CanInstall)
         {
            if ((InstallationProjectType)Options.InstallProjectType == InstallationProjectType.NextStepApoIdent ||
               (InstallationProjectType)Options.InstallProjectType == InstallationProjectType.IdentModule)
            {
               RestartProcess(InstallationProjectType.QuantifierModule);

               return;
            }
            else if ((InstallationProjectType)Options.InstallProjectType == InstallationProjectType.QuantifierModule)
            {
               Console.WriteLine("Install QuantifierModule ...");

               was_success = StartInstallProcess(QuantifierModuleLookopUnit);
            }
         }


      }



      /// <summary>
      /// Starts the upgrader executable again with all original arguments plus "--install-type" and
      /// the next product. It does not wait for that process, and it only logs failures.
      /// </summary>
      void RestartProcess(InstallationProjectType installationProjectType)
      {
         try
         {
            Process process = new()
            {
               // start the upgrader executable again 
               StartInfo =
               {
                  FileName = UpgraderGlobalDefinitions.ExternalUpgraderFile
               }
            };

            foreach (string arg in Options.AllArgs)
               process.StartInfo.ArgumentList.Add(arg);

            process.StartInfo.ArgumentList.Add("--install-type");
            process.StartInfo.ArgumentList.Add(installationProjectType.ToString());
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;

            if (process.Start())
               Console.WriteLine("Process successfully restarted");
         }
         catch (Exception e)
         {
            Console.WriteLine("Installer process (restart) failed: {0}", e);
         }
      }


      bool StartInstallProcess(LookupUnit lookup_unit)
      {
         try
         {
            Process process = new();


            // Runs the first file that matches the unit's regex as the installer. With no match,
            // the index throws and the catch returns false.
            process.StartInfo.FileName = GetDownloadFiles(lookup_unit)[0].FullName;

            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;

            _ = process.Start();

            process.WaitForExit();

            // A non-zero installer exit is treated as failure, which stops the remaining products
            // in Install.
            if (process.ExitCode != 0)
               throw new Exception(string.Format("Exited with {0}", process.ExitCode));


            Console.WriteLine("Installer process success,");

            return true;
         }
         catch (Exception e)
         {
            Console.WriteLine("Installer process failed: {0}", e);

            return false;
         }
      }


      // =====================================================================
      //
      // Lookup
      //
      // =====================================================================

      [SupportedOSPlatform("windows")]
      void Lookup()
      {
         // Sets up the lookup for each product in turn.
         CatalogLocale.LocaleType locale_type = (CatalogLocale.LocaleType)Options.LocaleType;

         Trace.Assert(VersionSearcher != null, "this.VersionSearcher != null");
         Trace.Assert(LinkManager != null, "this.LinkManager != null");

         VersionSearcher? version_searcher = VersionSearcher;
         LinkManager? link_manager = LinkManager;

         // Lookup passes a delay of 0, unlike ShowAvailableUpgrades, which passes the configured
         // DelayInDays.
         ApoIdentLookupUnit = new(InstallationProjectType.NextStepApoIdent, locale_type, 0, version_searcher)
         {
            Url = link_manager.GetLink(InstallationProjectType.NextStepApoIdent)
         };

         StartLookupProcess(ApoIdentLookupUnit);
         // Write runs even if the lookup failed, because StartLookupProcess logs its errors and
         // does not rethrow.
         ApoIdentLookupUnit.Write();



         IdentModuleLookupUnit = new(InstallationProjectType.IdentModule, locale_type, 0, version_searcher)
         {
            Url = link_manager.GetLink(InstallationProjectType.IdentModule)
         };

         StartLookupProcess(IdentModuleLookupUnit);
         IdentModuleLookupUnit.Write();

         QuantifierModuleLookopUnit = new(InstallationProjectType.QuantifierModule, locale_type, 0, version_searcher)
         {
            Url = link_manager.GetLink(InstallationProjectType.QuantifierModule)
         };

         StartLookupProcess(QuantifierModuleLookopUnit);
         QuantifierModuleLookopUnit.Write();
      }


      /// <summary>
      /// Runs "curl -IL" to fetch only the response headers, following redirects, and hands the
      /// header text to SetFromLookup.
      /// </summary>
      void StartLookupProcess(LookupUnit lookup_unit)
      {
         try
         {
            Console.WriteLine(string.Format("-IL \"{0}\"", lookup_unit.Url));

            Process process = new()
            {
               StartInfo =
               {
                  FileName = "curl",
                  ArgumentList = { "-IL", lookup_unit.Url! },

                  CreateNoWindow = true,
                  UseShellExecute = false,
                  RedirectStandardOutput = true,
               }
            };

            _ = process.Start();

            // Stdout is read to the end before WaitForExit. Waiting first could block once the
            // redirected output pipe fills.
            string output = process.StandardOutput.ReadToEnd();

            process.WaitForExit();

            // The captured output goes into the exception text so the log shows what curl
            // returned.
            if (process.ExitCode != 0)
               throw new Exception(string.Format("Process exited with {0}\n{1}", process.ExitCode, output));

            lookup_unit.SetFromLookup(output);
         }
         catch (Exception e)
         {
            Console.WriteLine("Lookup process failed: {0}", e);
         }
      }


      // =====================================================================
      //
      // Show available upgrades
      //
      // =====================================================================

      [SupportedOSPlatform("windows")]
      void ShowAvailableUpgrades()
      {
         Trace.Assert(VersionSearcher != null, "this.VersionSearcher != null");

         CatalogLocale.LocaleType locale_type = (CatalogLocale.LocaleType)Options.LocaleType;


         // Fills each unit from the download folder only when exactly one file matches. With zero
         // or several matches, SetFromDownloads is skipped for that unit.
         ApoIdentLookupUnit = new(InstallationProjectType.NextStepApoIdent, locale_type, (uint)Options.DelayInDays, VersionSearcher);
         List<FileInfo> list = GetDownloadFiles(ApoIdentLookupUnit);
         if (list.Count == 1)
            ApoIdentLookupUnit.SetFromDownloads(list[0]);

         IdentModuleLookupUnit = new(InstallationProjectType.IdentModule, locale_type, (uint)Options.DelayInDays, VersionSearcher);
         list = GetDownloadFiles(IdentModuleLookupUnit);
         if (list.Count == 1)
            IdentModuleLookupUnit.SetFromDownloads(list[0]);

         QuantifierModuleLookopUnit = new(InstallationProjectType.QuantifierModule, locale_type, (uint)Options.DelayInDays, VersionSearcher);
         list = GetDownloadFiles(QuantifierModuleLookopUnit);
         if (list.Count == 1)
            QuantifierModuleLookopUnit.SetFromDownloads(list[0]);


         // CheckUpgrades must run before Write and WriteInstallableDownloads, because both read
         // the CanInstall flags it sets.
         CheckUpgrades();


         ApoIdentLookupUnit!.Write();
         IdentModuleLookupUnit!.Write();
         QuantifierModuleLookopUnit!.Write();


         WriteInstallableDownloads();

      }



      /// <summary>
      /// Resets every CanInstall flag to false. A unit then becomes installable only if it has an
      /// upgrade type other than None, its delay is outdated and all installed products share one
      /// major and minor version. The modules also need a local installation, while the main
      /// product does not.
      /// </summary>
      void CheckUpgrades()
      {
         // Computed once, so one version mismatch blocks all three products at once.
         bool has_same_version = AllHaveSameVersions();


         Trace.Assert(ApoIdentLookupUnit != null, "this.ApoIdentLookupUnit != null");

         ApoIdentLookupUnit.CanInstall = false;


         if ( (ApoIdentLookupUnit!.VersionResult.UpgradeType != VersionComparerer.UpgradeType.None  ) && 
              ApoIdentLookupUnit.DelayIsOutdated )
         {
            ApoIdentLookupUnit.CanInstall = has_same_version;
         }


         Trace.Assert(IdentModuleLookupUnit != null, "this.IdentModuleLookupUnit != null");

         IdentModuleLookupUnit.CanInstall = false;


         if (IdentModuleLookupUnit.HasLocalInstallation &&
            IdentModuleLookupUnit.VersionResult.UpgradeType != VersionComparerer.UpgradeType.None && 
            IdentModuleLookupUnit.DelayIsOutdated)
         {
            IdentModuleLookupUnit.CanInstall = has_same_version;
         }


         Trace.Assert(QuantifierModuleLookopUnit != null, "this.QuantifierModuleLookopUnit != null");

         QuantifierModuleLookopUnit.CanInstall = false;


         if (QuantifierModuleLookopUnit.HasLocalInstallation && 
            QuantifierModuleLookopUnit.VersionResult.UpgradeType != VersionComparerer.UpgradeType.None && 
            QuantifierModuleLookopUnit.DelayIsOutdated)
         {
            QuantifierModuleLookopUnit.CanInstall = has_same_version;
         }
      }


      /// <summary>
      /// Compares the main product's relevant major and minor ids with those of each module that is
      /// installed locally. Modules that are not installed are ignored. Example: main (3,1), ident
      /// module (3,1) and quantifier module (3,0) give false. Two null ids compare as equal.
      /// </summary>
      bool AllHaveSameVersions()
      {
         bool value = true;


         Trace.Assert(ApoIdentLookupUnit != null, "this.ApoIdentLookupUnit != null");

         int? major_id_a = ApoIdentLookupUnit.GetRelevantMajorId();
         int? minor_id_a = ApoIdentLookupUnit.GetRelevantMinorId();


         Trace.Assert(IdentModuleLookupUnit != null, "this.IdentModuleLookupUnit != null");

         if (IdentModuleLookupUnit.HasLocalInstallation)
         {
            int? major_id = IdentModuleLookupUnit.GetRelevantMajorId();
            int? minor_id = IdentModuleLookupUnit.GetRelevantMinorId();

            // Once value is false it stays false, so later modules are not compared.
            if (value)
               value = (major_id_a == major_id && minor_id_a == minor_id);
         }


         Trace.Assert(QuantifierModuleLookopUnit != null, "this.QuantifierModuleLookopUnit != null");

         if (QuantifierModuleLookopUnit.HasLocalInstallation)
         {
            int? major_id = QuantifierModuleLookopUnit.GetRelevantMajorId();
            int? minor_id = QuantifierModuleLookopUnit.GetRelevantMinorId();

            if (value)
               value = (major_id_a == major_id && minor_id_a == minor_id);
         }


         return value;
      }



      /// <summary>
      /// Writes one line per product, with the version wrapped between two copies of the product's
      /// key, or NO_VERSION when CanInstall is false.
      /// </summary>
      void WriteInstallableDownloads()
      {
         Trace.Assert(ApoIdentLookupUnit != null, "this.ApoIdentLookupUnit != null");

         if (ApoIdentLookupUnit.CanInstall)
            Console.WriteLine("{0}{1}{0}", UpgraderGlobalDefinitions.UPGRADE_APOIDENT_KEY, ApoIdentLookupUnit.VersionResult.Version);
         else
            Console.WriteLine("{0}{1}{0}", UpgraderGlobalDefinitions.UPGRADE_APOIDENT_KEY, "NO_VERSION");



         Trace.Assert(IdentModuleLookupUnit != null, "this.IdentModuleLookupUnit != null");

         if (IdentModuleLookupUnit.CanInstall)
         {
            // Module lines add the id as major and two-digit minor. For example, Major 3 and Minor
            // 5 give "3-05", written after the version.
            string text = string.Format("{0}-{1}", IdentModuleLookupUnit.VersionResult.Id!.Major, IdentModuleLookupUnit.VersionResult.Id.Minor.ToString("D2"));

            Console.WriteLine("{0}{1}-{2}{0}", UpgraderGlobalDefinitions.UPGRADE_IDENTMODULE_KEY, IdentModuleLookupUnit.VersionResult.Version, text);
         }
         else
         {
            Console.WriteLine("{0}{1}{0}", UpgraderGlobalDefinitions.UPGRADE_IDENTMODULE_KEY, "NO_VERSION");
         }



         Trace.Assert(QuantifierModuleLookopUnit != null, "this.QuantifierModuleLookopUnit != null");

         if (QuantifierModuleLookopUnit.CanInstall)
         {
            string text = string.Format("{0}-{1}", QuantifierModuleLookopUnit.VersionResult.Id!.Major, QuantifierModuleLookopUnit.VersionResult.Id.Minor.ToString("D2"));

            // The quantifier module uses the same format as the ident module, with its own key.
            Console.WriteLine("{0}{1}-{2}{0}", UpgraderGlobalDefinitions.QUANTIFIERMODULE_KEY, QuantifierModuleLookopUnit.VersionResult.Version, text);
         }
         else
         {
            Console.WriteLine("{0}{1}{0}", UpgraderGlobalDefinitions.QUANTIFIERMODULE_KEY, "NO_VERSION");
         }
      }


   }
}
