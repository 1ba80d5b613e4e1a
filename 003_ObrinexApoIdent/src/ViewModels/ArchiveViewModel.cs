/*
 * Backs the archive query dialog. The constructor loads archived report metadata, fills the
 * profile list with an extra "all profiles" entry, and stashes the profile settings that
 * CloseDialog later restores with Unstash. ExecuteSearch collects archive directories for the
 * chosen profile (or for all of them), reads XML metadata from year folders, and filters the
 * result through CurrentReportInfoFilter into ReportInfos. The print, copy, CSV export and detail
 * commands then work on ReportInfos or SelectedReportInfo. The search-mode commands and the
 * date-range property handlers keep the shared filter object in step with what the view shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Platform.Storage;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

using DynamicData;

using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdent.Helpers;
using Obrinex.ApoIdent.Models;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.IO;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.Reporting;
using Obrinex.ApoIdentCore.Reporting.ExpiryListPrint;
using Obrinex.ApoIdentCore.Reporting.LabelPrint;
using Obrinex.ApoIdentCore.Reporting.ReportData;
using Obrinex.ApoIdentCore.SectionManager.Pharmacy;
using Obrinex.PdfPrint;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.ViewModels
{
  public partial class ArchiveViewModel : DialogViewModel
  {
    // ///////////////////////////////////////////////////////////////////////
    // fields
    // ///////////////////////////////////////////////////////////////////////

    private static readonly string ALL_PROFILES_KEY = Catalog.GetString("All profiles");

    /// <summary>
    /// Maps each archive directory searched to the reports read from it; ExecuteSearch clears and
    /// rebuilds it on every run and uses the directory path as both the key and the folder to scan.
    /// </summary>
    private Dictionary<string, List<ReportInfo>> Queries = [];

    /// <summary>
    /// Current search results shown in the view; cleared at the start of each search and whenever
    /// the search mode changes.
    /// </summary>
    [ObservableProperty]
    public partial ObservableCollection<ReportInfo> ReportInfos { get; set; } = [];
    [ObservableProperty]
    public partial bool HasReportDatas { get; set; }
    [ObservableProperty]
    public partial string CurrentProfile { get; set; }
    /// <summary>
    /// Profile name to settings; the "all profiles" entry is stored with a null value, so code
    /// reading values from this map must allow for null.
    /// </summary>
    [ObservableProperty]
    public partial Dictionary<string, ProfileSettings> AllAvailableProfiles { get; set; } = new Dictionary<string, ProfileSettings>();
    [ObservableProperty]
    public partial PharmacyManager PharmacyManager { get; set; }
    [ObservableProperty]
    public partial bool IsPharmacyProfileComboBoxEnabled { get; set; }
    [ObservableProperty]
    public partial DateTimeOffset MinDate { get; set; }
    [ObservableProperty]
    public partial DateTimeOffset MaxDate { get; set; }
    [ObservableProperty]
    public partial DateTimeOffset MinExpireDate { get; set; }
    [ObservableProperty]
    public partial DateTimeOffset MaxExpireDate { get; set; }
    [ObservableProperty]
    public partial ReportInfoFilter CurrentReportInfoFilter { get; set; } = new ReportInfoFilter();
    [ObservableProperty]
    public partial ReportInfo SelectedReportInfo { get; set; } = new ReportInfo();
    [ObservableProperty]
    public partial bool IsReportInfoSelected { get; set; }
    [ObservableProperty]
    public partial string Title { get; set; }
    [ObservableProperty]
    public partial bool IsExpiredDateSearchVisible { get; set; }
    [ObservableProperty]
    public partial bool IsAdvancedSearchVisible { get; set; }
    [ObservableProperty]
    public partial bool IsNumberOfMatchesVisible { get; set; }
    [ObservableProperty]
    public partial bool IsSubstanceSearchVisible { get; set; } = true;
    [ObservableProperty]
    public partial string NumberOfMatches { get; set; } = string.Empty;
    [ObservableProperty]
    public partial bool IsSubstanceNameTestNumberOrCasNumberEntryFocused { get; set; }
    [ObservableProperty]
    public partial bool IsSubstanceNameEntryFocused { get; set; }

    /// <summary>
    /// Setting this, as the constructor does when an archive directory is configured, runs
    /// OnReportInfosFullChanged, which resets the date ranges.
    /// </summary>
    [ObservableProperty]
    public partial IEnumerable<ReportInfo> ReportInfosFull { get; set; } = [];
    [ObservableProperty]
    public partial bool IsLabelPrintEnabled { get; set; }

    /// <summary>
    /// One guard shared by PrintReport, PrintLabel and PrintExpiryList, so a second print request
    /// is ignored while any of them is still running.
    /// </summary>
    private bool can_print_report_execute = true;

    /// <summary>
    /// Picked from the file type chosen in SaveQuery's save dialog; it decides how the Batch,
    /// TestId and CasNumber columns are written.
    /// </summary>
    public enum CsvType
    {
      Excel,
      LibreOffice
    }

    // ///////////////////////////////////////////////////////////////////////
    // constructor                                                      public
    // ///////////////////////////////////////////////////////////////////////

    public ArchiveViewModel(AppControl control)
      : base(control)
    {
      Title = Catalog.GetString("Archive Query");

      // An empty or null path skips both the stash and the archive load, but the profile list is
      // still filled below.
      string archive_directory = App.ServiceProvider.GetRequiredService<ApoIdentCoreAccessService>().GetArchive();

      if (!string.IsNullOrEmpty(archive_directory))
      {
        // stash profile settings
        control.ProfileManager.Stash();

        // Uses the real file system through the System.IO.Abstractions wrapper.
        ReportInfosFull = ArchivLoader.LoadQueries(archive_directory, new System.IO.Abstractions.FileSystem());
      }

      foreach (var keyValue in control.ProfileManager.AllProfiles)
      {
        AllAvailableProfiles.Add(keyValue.Key, keyValue.Value);
      }

      // Appended after the real profiles; Dictionary.Add throws if a profile already uses the same
      // localized key.
      AllAvailableProfiles.Add(ALL_PROFILES_KEY, null);

      InitPharmacyManager(App.ServiceProvider.GetRequiredService<ApoIdentCoreAccessService>().GetProfiles());
      SetPharmacyOperatorEntry();
      SetPharmacySensitives();
    }

    /// <summary>
    /// Acts only on its first call. PharmacyManager is assigned before CurrentProfile, so the
    /// OnCurrentProfileChanged handler that this assignment triggers re-enters here, finds
    /// PharmacyManager non-null and returns without doing anything.
    /// </summary>
    private void InitPharmacyManager(ProfileManager profiles)
    {
      if (PharmacyManager == null)
      {
        PharmacyManager = control.PharmacyManager;

        if (PharmacyManager.ProfileManager.CurrentProfile != null)
        {
          CurrentProfile = PharmacyManager.ProfileManager.CurrentProfile.Name;
        }
      }
    }

    private void SetPharmacyOperatorEntry()
    {
    }

    /// <summary>
    /// The combo box is enabled only when there is more than one profile and the app is not
    /// quitting, not busy, not referencing, and either connected or holding non-measurable data.
    /// </summary>
    private void SetPharmacySensitives()
    {
      bool sensitive = !control.GlobalStates.QuitRequested
                    && !control.GlobalStates.Busy
                    && (control.GlobalStates.ConnectionSuccess
                      || control.GlobalStates.HasNotMeasurableData)
                    && !control.MeasurementManager.IsReferencing;

      IsPharmacyProfileComboBoxEnabled = (control.ProfileManager.AllProfiles.Count > 1) && sensitive;
    }

    // ///////////////////////////////////////////////////////////////////////
    // methods
    // ///////////////////////////////////////////////////////////////////////

    [RelayCommand(CanExecute = nameof(CanPrintReportExecute))]
    private async Task PrintReport()
    {
      // A request that arrives while the flag is false is dropped silently, not queued.
      if (!can_print_report_execute)
      {
        return;
      }
      can_print_report_execute = false;

      try
      {
        // Prints the PDF stored with the selected report; any failure is caught below, so the flag
        // is always reset afterwards.
        PdfPrinting.Print(SelectedReportInfo.PdfFileFullName);
      }
      catch (Exception ex)
      {
        string msg = string.Format(Catalog.GetString("Cannot show report '{0}': {1}"),
          SelectedReportInfo.PdfFileFullName, ex.Message);

        ShowErrorMessage(msg, ex);
      }

      can_print_report_execute = true;
    }

    [RelayCommand(CanExecute = nameof(CanPrintReportExecute))]
    private async Task PrintLabel()
    {
      if (!can_print_report_execute)
      {
        return;
      }
      can_print_report_execute = false;

      try
      {
        // Uses the label printer settings held by control; OnSelectedReportInfoChanged enables
        // this command in the view only when those settings report a printer.
        LabelPrinter.Print(control.LabelPrinterSettings, SelectedReportInfo);
      }
      catch (Exception ex)
      {
        // Writes the full exception, including its stack trace, to the console in addition to the
        // dialog message.
        Console.Write("Error label print: " + ex);
        string msg = string.Format(Catalog.GetString("Cannot print label: {0}"), ex.Message);
        ShowErrorMessage(msg, ex);
      }

      can_print_report_execute = true;
    }

    [RelayCommand()]
    private async Task PrintExpiryList()
    {
      if (!can_print_report_execute)
      {
        return;
      }
      can_print_report_execute = false;

      // The list is built and printed on a thread-pool thread. The finally block inside the lambda
      // resets the guard even when the current profile is missing or the list is empty.
      await Task.Run(() =>
      {
        ExpiryList expiryList = null;

        try
        {
          // Throws a NullReferenceException here when no profile is current; the catch reports it.
          expiryList = new ExpiryList(control.ProfileManager.CurrentProfile.Company, string.Empty);
          // The running index passed with each report starts at 0 and follows the order of
          // ReportInfos, that is, the filtered search order.
          int i = 0;

          foreach (var reportInfo in ReportInfos)
          {
            expiryList.Add(reportInfo, i++);
          }

          // An empty result from Get() is turned into an exception so that it goes through the
          // same error path as a real failure.
          if (!expiryList.Get().Any())
          {
            throw new Exception(Catalog.GetString("No expiration list found."));
          }

          expiryList.Print();
        }
        catch (Exception ex)
        {
          // expiryList is still null if the constructor threw, so the file name in the message
          // falls back to an empty string.
          string msg = string.Format(Catalog.GetString("Cannot print report '{0}': {1}"),
            expiryList?.FileName ?? string.Empty, ex.Message);

          ShowErrorMessage(msg, ex);
        }
        finally
        {
          can_print_report_execute = true;
        }
      });
    }

    /// <summary>
    /// CanExecute predicate for PrintReport and PrintLabel; PrintExpiryList checks the same flag
    /// only inside its own body.
    /// </summary>
    private bool CanPrintReportExecute()
    {
      return can_print_report_execute;
    }

    [RelayCommand()]
    internal void ShowInformation()
    {
      // Returns only on an explicit null; the initial value is an empty ReportInfo, so before any
      // selection the info dialog opens for that empty object.
      if (SelectedReportInfo == null)
      {
        return;
      }

      try
      {
        var viewModel = new ArchiveInfoViewModel(control, SelectedReportInfo);
        // The info dialog is queued through SubNotificationManager, not shown modally here.
        SubNotificationManager.AddDialogViewModel(viewModel);
      }
      catch (Exception ex)
      {
        // This message is built with string interpolation and is not passed through Catalog, so it
        // is not translated.
        string msg = $"Cannot show information '{SelectedReportInfo}': {ex.Message}";
        ShowErrorMessage(msg, ex);
      }
    }

    [RelayCommand()]
    private void ShowReport()
    {
      if (SelectedReportInfo == null)
      {
        return;
      }

      try
      {
        // Hands the PDF path to the operating system's default handler; a missing file or missing
        // handler ends up in the catch.
        Process.OpenUri(SelectedReportInfo.PdfFileFullName);
      }
      catch (Exception ex)
      {
        string msg = string.Format(Catalog.GetString("Cannot show report '{0}': {1}"),
          SelectedReportInfo.PdfFileFullName, ex.Message);

        ShowErrorMessage(msg, ex);
      }
    }

    [RelayCommand()]
    private void ExecuteSearch()
    {
      ReportInfos.Clear();

      try
      {
        List<string> directories = [];
        // Comparison is against the localized key, so it matches the same text the constructor
        // added to AllAvailableProfiles.
        if (CurrentProfile == ALL_PROFILES_KEY)
        {
          // Skips profiles whose archive folder does not exist and adds each path once; for
          // example, two profiles sharing one folder produce a single directory entry.
          foreach (var profile in control.ProfileManager.AllProfiles.Values.Where((profile) => Directory.Exists(profile.ArchiveDirPath) && !directories.Contains(profile.ArchiveDirPath)))
          {
            directories.Add(profile.ArchiveDirPath);
          }
        }
        else if (control.ProfileManager.CurrentProfile != null)
        {
          // This path is not checked for existence. If the folder is missing,
          // Directory.GetDirectories in ReadQueryMetadata throws and the whole search ends in the
          // catch with zero matches.
          directories.Add(control.ProfileManager.CurrentProfile.ArchiveDirPath);
        }

        Console.WriteLine("Query data from following directories:");
        foreach (var dir in directories)
        {
          Console.WriteLine("\t" + dir);
        }

        Queries.Clear();
        foreach (var dir in directories)
        {
          Queries.Add(dir, []);
          ReadQueryMetadata(dir, dir);
        }

        var combinedQueriesList = new List<ReportInfo>();

        // The existence filter keeps the dictionary lookup to directories that were read
        // successfully in the loop above.
        foreach (var directory in directories.Where(Directory.Exists))
        {
          combinedQueriesList.AddRange(this.Queries[directory]);
        }

        // Filtering uses CurrentReportInfoFilter, whose mode and date ranges are set by the Show…
        // commands and the date property handlers.
        ReportInfos.AddRange(combinedQueriesList.xApplySearch(CurrentReportInfoFilter));
      }
      catch (Exception ex)
      {
        string msg = string.Format(Catalog.GetString("Archive search failed: {0}"), ex.Message);

        ShowErrorMessage(msg, ex);
      }
      finally
      {
        // Runs even after a failure, so the count, the visibility and the cleared selection and
        // label flags always match ReportInfos.
        NumberOfMatches = string.Format(Catalog.GetString("{0} matches found."), ReportInfos.Count);
        IsNumberOfMatchesVisible = true;
        IsReportInfoSelected = false;

        IsLabelPrintEnabled = false;

        HasReportDatas = ReportInfos.Count > 0;
      }
    }

    [RelayCommand()]
    private void CloseDialog()
    {
      try
      {
        // Restores the profile settings stashed in the constructor, undoing profile switches made
        // through the combo box, before the dialog is confirmed.
        control.ProfileManager.Unstash();

        Confirm();
      }
      catch (Exception ex)
      {
        string msg = string.Format(Catalog.GetString("Error while closing dialog: {0}"), ex.Message);
        ShowErrorMessage(msg, ex);
      }
    }

    [RelayCommand()]
    private async Task CopyQuery()
    {
      // Assumes a classic desktop lifetime; the null-forgiving operator only silences the compiler
      // when no main window exists.
      var mainWin = (Application.Current.ApplicationLifetime
          as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
      var topLevel = TopLevel.GetTopLevel(mainWin)!;
      try
      {
        // Prefers the last folder used for an export when it still exists, otherwise the default
        // data export folder.
        var suggestedStartLocation = !string.IsNullOrEmpty(control.GuiSettings.LastQueryExportFolder)
                    && Directory.Exists(control.GuiSettings.LastQueryExportFolder)
            ? control.GuiSettings.LastQueryExportFolder
            : control.FileSystem.DefaultDataExportDir;

        var destFolders = await topLevel.StorageProvider
            .OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
              Title = Catalog.GetString("Copy to ..."),
              AllowMultiple = false,
              SuggestedStartLocation = await topLevel.StorageProvider.TryGetFolderFromPathAsync(suggestedStartLocation)
            });

        // A cancelled picker returns an empty list and ends the copy quietly.
        if (destFolders.Count == 0)
        {
          Console.WriteLine("Abort copying files.");
          return;
        }

        // A storage item without a local file-system path cannot be used as a copy target, so it
        // is reported as an error.
        var destFolder = destFolders[0].TryGetLocalPath();
        if (string.IsNullOrEmpty(destFolder))
        {
          throw new InvalidOperationException($"Invalid destination directory path: {destFolders[0]}");
        }

        // Despite its name, this flag is set when a report's PDF does not exist, and it triggers
        // the incomplete-copy notice below.
        bool pdfFileFound = false;
        List<string> files = [];
        foreach (var reportInfo in ReportInfos)
        {
          string csvFile = reportInfo.CsvFileFullName;
          string pdfFile = reportInfo.PdfFileFullName;

          // CSV and PDF files are each added only if present; a report with neither contributes
          // nothing.
          if (File.Exists(csvFile))
          {
            files.Add(csvFile);
          }

          if (File.Exists(pdfFile))
          {
            files.Add(pdfFile);
          }
          else
          {
            pdfFileFound = true;
          }
        }

        if (files.Count == 0)
        {
          throw new Exception(Catalog.GetString("No files found."));
        }

        if (pdfFileFound)
        {
          Console.WriteLine(Catalog.GetString("At least one report (PDF file) is missing. Copied files will be incomplete."));
        }

        // On Windows the shell copy shows its own progress dialog. Elsewhere files are copied one
        // by one by file name only, so two source files with the same name overwrite each other in
        // the target folder.
        if (System.OperatingSystem.IsWindows())
        {
          WindowsShell.CopyFiles([.. files], destFolder, Catalog.GetString(@"Copying query results ..."));
        }
        else
        {
          foreach (var file in files)
          {
            File.Copy(file, Path.Combine(destFolder, Path.GetFileName(file)), overwrite: true);
          }
        }
      }
      catch (Exception ex)
      {
        string msg = string.Format(Catalog.GetString("Cannot copy files: {0}"), ex.Message);

        ShowErrorMessage(msg, ex);
      }
    }

    /// <summary>
    /// Only subfolders whose name is "20" followed by two digits, for example 2023, are scanned,
    /// and within each only the .QueryMetaData folder's *.xml files.
    /// </summary>
    private void ReadQueryMetadata(string directory, string key)
    {
      Regex regexYear = new("^20\\d\\d$");

      var yearDirectories = Directory.GetDirectories(directory);

      foreach (var yearDirectory in yearDirectories)
      {
        if (regexYear.Match(Path.GetFileName(yearDirectory)).Success)
        {
          var metaDataDir = Path.Combine(yearDirectory, ".QueryMetaData");

          if (Directory.Exists(metaDataDir))
          {
            var metaDataFiles = Directory.GetFiles(metaDataDir, "*.xml");

            foreach (var metaDataFile in metaDataFiles)
            {
              try
              {
                // A file that fails to parse is logged and skipped, so one bad metadata file does
                // not stop the rest of the search.
                var reportInfo = ReportInfo.Read(metaDataFile, null);
                Queries[key].Add(reportInfo);
              }
              catch (Exception ex)
              {
                Console.WriteLine("Error while reading query meta data from file {0}: {1}", metaDataFile, ex);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// DateTime.MinValue marks a missing expiry date and is written as "-"; any other date uses the
    /// current culture's short date pattern.
    /// </summary>
    private static string GetExpiryDate(DateTime date)
    {
      return date != DateTime.MinValue ? date.ToString("d") : "-";
    }

    [RelayCommand()]
    private void ShowSubstanceSearch()
    {
      ReportInfos.Clear();
      // Each search-mode command stores its own FilterMode value (0, 1 or 2) together with the
      // matching panel visibility, and ExecuteSearch passes that mode to xApplySearch through the
      // shared filter.
      CurrentReportInfoFilter.FilterMode = 0;
      IsSubstanceSearchVisible = true;
      IsAdvancedSearchVisible = false;
      IsExpiredDateSearchVisible = false;
      IsNumberOfMatchesVisible = false;
      // Raising the focus flag lets the view move the cursor into the substance entry box.
      IsSubstanceNameTestNumberOrCasNumberEntryFocused = true;
    }

    [RelayCommand()]
    private void ShowExpiredDateSearch()
    {
      ReportInfos.Clear();
      CurrentReportInfoFilter.FilterMode = 1;
      IsSubstanceSearchVisible = false;
      IsAdvancedSearchVisible = false;
      IsExpiredDateSearchVisible = true;
      IsNumberOfMatchesVisible = false;
    }

    [RelayCommand()]
    private void ShowAdvancedSearch()
    {
      ReportInfos.Clear();
      CurrentReportInfoFilter.FilterMode = 2;
      IsSubstanceSearchVisible = false;
      IsAdvancedSearchVisible = true;
      IsExpiredDateSearchVisible = false;
      IsNumberOfMatchesVisible = false;
      // Focuses the substance name field in the advanced panel.
      IsSubstanceNameEntryFocused = true;
    }

    private void InitReportInfo()
    {
      // Assigning through the properties runs the OnMin…/OnMax…Changed handlers, which copy each
      // bound into CurrentReportInfoFilter; DateTime converts implicitly to DateTimeOffset using
      // the local offset.
      MinExpireDate = new DateTime(2010, 1, 1);
      MaxExpireDate = new DateTime(2035, 12, 31);
      MinDate = new DateTime(2010, 1, 1);
      MaxDate = new DateTime(2035, 12, 31);
    }

    partial void OnCurrentProfileChanged(string oldValue, string newValue)
    {
      // Empty and unchanged values are ignored, which also covers the first assignment from
      // InitPharmacyManager repeating a value.
      if (string.IsNullOrEmpty(newValue))
      {
        return;
      }

      if (newValue == oldValue)
      {
        return;
      }

      // The "all profiles" entry has no settings, so it leaves the current profile unchanged and
      // only resets the date ranges.
      if (newValue != ALL_PROFILES_KEY)
      {
        // load profile settings
        control.ProfileManager.CurrentProfile = control.ProfileManager.AllProfiles[newValue];

        InitPharmacyManager(App.ServiceProvider.GetRequiredService<ApoIdentCoreAccessService>().GetProfiles());
        SetPharmacyOperatorEntry();
        SetPharmacySensitives();
      }

      // ReportInfos starts as an empty collection, so this resets the date ranges unless
      // ReportInfos has been set to null.
      if (ReportInfos != null)
      {
        InitReportInfo();
      }
    }

    partial void OnMinDateChanged(DateTimeOffset value)
    {
      // Each of the four date handlers mirrors its bound into the filter that ExecuteSearch
      // applies.
      CurrentReportInfoFilter.MinDate = value;
    }

    partial void OnMaxDateChanged(DateTimeOffset value)
    {
      CurrentReportInfoFilter.MaxDate = value;
    }

    partial void OnMinExpireDateChanged(DateTimeOffset value)
    {
      CurrentReportInfoFilter.MinExpireDate = value;
    }

    partial void OnMaxExpireDateChanged(DateTimeOffset value)
    {
      CurrentReportInfoFilter.MaxExpireDate = value;
    }

    partial void OnSelectedReportInfoChanged(ReportInfo oldValue, ReportInfo newValue)
    {
      // A null selection is ignored, so IsReportInfoSelected is not cleared here; ExecuteSearch
      // clears it instead.
      if (newValue == null)
      {
        return;
      }
      IsReportInfoSelected = true;
      // Label printing is offered only when a label printer is configured.
      IsLabelPrintEnabled = control.LabelPrinterSettings.HasPrinter;
    }

    partial void OnReportInfosFullChanged(IEnumerable<ReportInfo> value)
    {
      InitReportInfo();
    }

    [RelayCommand()]
    private async Task SaveQuery()
    {
      // Both file types declare the same pattern and MIME type, so the CSV flavour can only be
      // told apart by which instance the picker returns.
      FilePickerSaveOptions? optionsGenerateCsvFile = null;
      var csvType = CsvType.Excel;
      IStorageFile selectedCsvFile;
      try
      {
        var mainWin = (Application.Current.ApplicationLifetime
            as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        var topLevel = TopLevel.GetTopLevel(mainWin)!;

        var suggestedStartLocation = !string.IsNullOrEmpty(control.GuiSettings.LastQueryExportFolder)
            && Directory.Exists(control.GuiSettings.LastQueryExportFolder)
            ? control.GuiSettings.LastQueryExportFolder
            : control.FileSystem.DefaultDataExportDir;

        var csvExcelFilePickerFileType = new FilePickerFileType("CSV (Excel)")
        {
          Patterns = new[] { "*.csv" },
          MimeTypes = new[] { "text/csv" }
        };
        var csvLibreFilePickerFileType = new FilePickerFileType("CSV (LibreOffice)")
        {
          Patterns = new[] { "*.csv" },
          MimeTypes = new[] { "text/csv" }
        };

        optionsGenerateCsvFile = new FilePickerSaveOptions
        {
          Title = "CSV speichern",
          SuggestedFileName = "export.csv",
          DefaultExtension = "csv",
          FileTypeChoices = new[] { csvExcelFilePickerFileType, csvLibreFilePickerFileType },
          SuggestedStartLocation = await topLevel.StorageProvider.TryGetFolderFromPathAsync(suggestedStartLocation),
          ShowOverwritePrompt = true
        };

        var result = await topLevel.StorageProvider.SaveFilePickerWithResultAsync(optionsGenerateCsvFile);
        selectedCsvFile = result.File;
        // Compared by reference against the two instances created above; if neither matches, for
        // example when no type is reported, csvType stays Excel.
        if (result.SelectedFileType == csvLibreFilePickerFileType)
        {
          csvType = CsvType.LibreOffice;
        }
        else if (result.SelectedFileType == csvExcelFilePickerFileType)
        {
          csvType = CsvType.Excel;
        }
      }
      catch (Exception ex)
      {
        ShowErrorMessage(string.Format(Catalog.GetString("Cannot select CSV file: {0}"), ex.Message), ex);
        return;
      }

      // A cancelled dialog leaves File null and ends the export without a message.
      if (selectedCsvFile == null)
      {
        return;
      }

      try
      {
        string filename = selectedCsvFile.TryGetLocalPath();
        if (string.IsNullOrEmpty(filename))
        {
          ShowErrorMessage(Catalog.GetString("Cannot get local path for CSV file."));
          return;
        }

        // Overwrites the file and writes UTF-16 text; the using declaration disposes the writer
        // when the try block ends.
        using var writer = new StreamWriter(filename, false, Encoding.Unicode);

        StringBuilder sb = new();

        // A tab-separated header of nine columns, with a newline after the last one; each data row
        // below follows the same column order.
        sb.Append(Catalog.GetString("Primary Name") + "\t");
        sb.Append(Catalog.GetString("Latin Name") + "\t");
        sb.Append(Catalog.GetString("Identified") + "\t");
        sb.Append(Catalog.GetString("Producer") + "\t");
        sb.Append(Catalog.GetString("Batch") + "\t");
        sb.Append(Catalog.GetString("Test ID") + "\t");
        sb.Append(Catalog.GetString("CAS Number") + "\t");
        sb.Append(Catalog.GetString("Timestamp") + "\t");
        sb.Append(Catalog.GetString("Expiry date") + "\n");

        bool excel = csvType == CsvType.Excel;
        foreach (var reportInfo in ReportInfos)
        {
          sb.Append(reportInfo.DefaultName + "\t");
          sb.Append(reportInfo.LatinName + "\t");
          sb.Append((reportInfo.CustomerResult ? Catalog.GetString("Yes") : Catalog.GetString("No")) + "\t");
          sb.Append(reportInfo.ProducerAndDistributor + "\t");
          // Batch, TestId and CasNumber are written in one of two forms. In Excel mode the value
          // is prefixed with a fixed \x81 character and followed by a tab; in LibreOffice mode it
          // is wrapped in double quotes, for example "A12" then a tab.
          sb.AppendFormat("{0}{1}{2}", excel ? "\x81" : "\"", reportInfo.Batch, excel ? "\t" : "\"\t");
          sb.AppendFormat("{0}{1}{2}", excel ? "\x81" : "\"", reportInfo.TestId, excel ? "\t" : "\"\t");
          sb.AppendFormat("{0}{1}{2}", excel ? "\x81" : "\"", reportInfo.CasNumber, excel ? "\t" : "\"\t");
          sb.Append(reportInfo.Date.ToString("d") + "\t");
          sb.Append(GetExpiryDate(reportInfo.MinExpiryDate) + "\n");
        }

        // The whole text is built in memory first and then written with a single call.
        await writer.WriteAsync(sb.ToString());

        // Remembered only after the write succeeds, and then used as the suggested start folder by
        // both SaveQuery and CopyQuery.
        control.GuiSettings.LastQueryExportFolder = Path.GetDirectoryName(filename);
      }
      catch (Exception ex)
      {
        string msg = string.Format(Catalog.GetString("Cannot save CSV file: {0}"), ex.Message);

        ShowErrorMessage(msg, ex);
      }
    }
  }
}
