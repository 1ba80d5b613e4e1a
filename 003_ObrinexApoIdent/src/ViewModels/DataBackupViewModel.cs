/*
 * Drives a dialog that exports application data into a zip archive in a directory the user picks.
 * Choosing an export mode sets the archive name and whether a day count can be edited, and the
 * folder picker can replace the default Desktop target. Save subscribes four static AppControl
 * events before asking the control to write the archive; these events update the progress
 * counters, and finishing or failing removes all four handlers again. On success a message is
 * shown, and once it is dismissed the dialog confirms and closes; on failure the inputs are
 * enabled again and the error is reported.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.ViewModels
{
    /// <summary>
    /// View model for data backup dialog. 
    /// </summary>
    public partial class DataBackupViewModel : DialogViewModel
    {
        /// <summary>
        /// These are looked up once, when the type is initialized, and are not looked up again
        /// afterwards.
        /// </summary>
        private static readonly string BACKUP_CATALOG = Catalog.GetString("backup");
        private static readonly string CUSTOMER_SUPPORT_CATALOG = Catalog.GetString("customer support");
        private static readonly string DIR_CHOOSER_BUTTON_NAME_CATALOG = Catalog.GetString("Select directory for {0}");

        [ObservableProperty]
        private string _backup = "Backup";

        [ObservableProperty]
        private string _onlyLogFiles = "OnlyLogFiles";

        [ObservableProperty]
        private string _customerSupport = "CustomerSupport";

        [ObservableProperty]
        private bool isDataBackupEnable = true;

        [ObservableProperty]
        private bool isDataBackupNumberOfDaysEnable;

        [ObservableProperty]
        public int _maxProgressCount;

        [ObservableProperty]
        public bool _progressBarVisible;

        [ObservableProperty]
        public int _currentProgress;

        [ObservableProperty]
        public bool _progressIndeterminate;

        [ObservableProperty]
        public string title;

        [ObservableProperty]
        public AppControl.ExportMode _exportType;

        [ObservableProperty]
        public bool _hasSelectDirectoryError;

        /// <summary>
        /// The default name uses the backup prefix and a time stamp in minutes, so two archives
        /// made in the same minute and folder get the same name.
        /// </summary>
        [ObservableProperty]
        private string _zipFileName = string.Format(ZIP_FILE_NAME, BACKUP_FILE, DateTime.Now.ToString("yyyy-MM-dd_HH-mm"));

        [ObservableProperty]
        private string _selectDirectoryButtonName = string.Format(DIR_CHOOSER_BUTTON_NAME_CATALOG, BACKUP_CATALOG);

        [ObservableProperty]
        private string _selectedDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        /// <summary>
        /// The value -1 is what Backup mode resets this to, and also what Save passes when this
        /// value is null.
        /// </summary>
        [ObservableProperty]
        public int? _numberOfDays = -1;

        private const string BACKUP_FILE = "backup";
        private const string ONLY_LOGFILES = "logfiles";
        private const string CUSTOMER_SUPPORT_FILE = "customer_support";
        private const string ZIP_FILE_NAME = "apo_ident_{0}_{1}.zip";

        public DataBackupViewModel(AppControl control)
            : base(control)
        {
            Title = Catalog.GetString("Data Backup");
        }

        [RelayCommand]
        private async Task SelectDirectory()
        {
            // The error flag is cleared first, so it only shows the result of this attempt.
            HasSelectDirectoryError = false;
            try
            {
                // The picker is attached to the main window of the classic desktop lifetime.
                var topLevel = TopLevel.GetTopLevel((Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow);
                var storageProvider = topLevel.StorageProvider;
                var startLocationPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                var folderDialog = new FolderPickerOpenOptions
                {
                    Title = Catalog.GetString("Select directory for data export"),
                    AllowMultiple = false,
                    SuggestedStartLocation = await topLevel.StorageProvider.TryGetFolderFromPathAsync(startLocationPath),
                };

                var result = await storageProvider.OpenFolderPickerAsync(folderDialog);
                // A cancelled picker returns an empty list. The previous path stays and no error
                // is flagged.
                if (result.Count < 1)
                {
                    Console.WriteLine("Aborted data exchange path selection.");
                    return;
                }

                // TryGetLocalPath gives null for items that have no local file system path.
                // Throwing here sends that case, and a missing directory, through the same error
                // report below.
                var path = result[0].TryGetLocalPath();
                if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                {
                    throw new Exception(Catalog.GetString("Cannot get directory path."));
                }

                SelectedDirectoryPath = path;
            }
            catch (Exception exc)
            {
                HasSelectDirectoryError = true;
                string message = string.Format(Catalog.GetString("Cannot select directory path. {0}"), exc.Message);
                ShowErrorMessage(message, exc);
            }
        }

        [RelayCommand]
        private void ExportTypeChange(string mode)
        {
            try
            {
                // Parsing is case-sensitive. An unknown name throws before ExportType is assigned,
                // so the mode and file name keep their old values.
                ExportType = Enum.Parse<AppControl.ExportMode>(mode);
                string selectFileName = "";
                switch (ExportType)
                {
                    case AppControl.ExportMode.Backup:
                        // Backup drops any day count the user entered and locks the field.
                        NumberOfDays = -1;
                        IsDataBackupNumberOfDaysEnable = false;
                        selectFileName = BACKUP_FILE;
                        break;
                    case AppControl.ExportMode.CustomerSupport:
                        // This mode keeps whatever NumberOfDays already holds.
                        IsDataBackupNumberOfDaysEnable = true;
                        selectFileName = CUSTOMER_SUPPORT_FILE;
                        break;
                    case AppControl.ExportMode.OnlyLogFiles:
                        IsDataBackupNumberOfDaysEnable = true;
                        selectFileName = ONLY_LOGFILES;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // The time stamp is taken again on every switch, so the name shows when the mode
                // was last changed.
                ZipFileName = string.Format(ZIP_FILE_NAME, selectFileName, DateTime.Now.ToString("yyyy-MM-dd_HH-mm"));
            }
            catch (Exception exc)
            {
                string message = string.Format(Catalog.GetString("Cannot change export type. {0}"), exc.Message);
                ShowErrorMessage(message, exc);
            }
        }

        [RelayCommand]
        private void CloseDataBackupDialog()
        {
            try
            {
                // Confirm runs before the control closes the dialog. A throw from either call is
                // reported, and the dialog stays open.
                Confirm();
                control.CloseDataBackupDialog();
            }
            catch (Exception exc)
            {
                ShowErrorMessage("Cannot close data backup dialog: " + exc.Message, exc);
            }
        }

        [RelayCommand]
        private void Save()
        {
            // The inputs stay disabled until ZippingFailed turns them back on, or until the dialog
            // closes after success.
            IsDataBackupEnable = false;
            IsDataBackupNumberOfDaysEnable = false;
            // These events are static, so the handlers must be removed once the export ends. Both
            // OnZippingFinished and ZippingFailed remove all four.
            AppControl.ZippingFileCount += OnZipFileCountIncrement;
            AppControl.ZippingProgress += OnZippingProgressed;
            AppControl.ZippingFinished += OnZippingFinished;
            AppControl.ZippingFailed += OnZippingFailed;
            ProgressBarVisible = true;
            // Only the log-file export uses an indeterminate bar; the other modes show counted
            // progress.
            ProgressIndeterminate = ExportType == AppControl.ExportMode.OnlyLogFiles;
            CurrentProgress = 0;
            // The maximum starts at zero and grows by one for each ZippingFileCount event, so the
            // bar's range grows as files are counted.
            MaxProgressCount = 0;

            string zipFilePath = Path.Combine(SelectedDirectoryPath, ZipFileName);

            try
            {
                // A null day count becomes -1. An exception thrown here goes through the same
                // cleanup as the failure event.
                control.SaveDataBackup(zipFilePath, ExportType, NumberOfDays ?? -1);
            }
            catch (Exception ex)
            {
                ZippingFailed(ex);
            }
        }

        private void OnZippingProgressed(object? sender, EventArgs e)
        {
            // Each progress event moves the bar one step toward MaxProgressCount.
            CurrentProgress++;
        }

        private void OnZipFileCountIncrement(object? sender, EventArgs e)
        {
            MaxProgressCount++;
        }

        private void OnZippingFinished(object? sender, EventArgs e)
        {
            AppControl.ZippingFileCount -= OnZipFileCountIncrement;
            AppControl.ZippingProgress -= OnZippingProgressed;
            AppControl.ZippingFinished -= OnZippingFinished;
            AppControl.ZippingFailed -= OnZippingFailed;

            // The UI updates and the closing of the dialog are sent to the UI thread. The dialog
            // closes only after the success message has been awaited.
            Dispatcher.UIThread.InvokeAsync(async () =>
            {
                ProgressBarVisible = false;
                ProgressIndeterminate = false;
                var message = new MessageViewModel(this.control, Catalog.GetString("Success"), Catalog.GetString("The data backup was created successfully."));
                SubNotificationManager.AddDialogViewModel(message);
                await message.WaitAsync();
                CloseDataBackupDialog();
            });
        }

        private void OnZippingFailed(object? sender, EventArgs e)
        {
            // The exception is read from the AppControl that raised the event. The null-forgiving
            // cast expects the sender to be that type.
            ZippingFailed((sender as AppControl)!.DataBackupException);
        }

        private void ZippingFailed(Exception? ex)
        {
            AppControl.ZippingFileCount -= OnZipFileCountIncrement;
            AppControl.ZippingProgress -= OnZippingProgressed;
            AppControl.ZippingFinished -= OnZippingFinished;
            AppControl.ZippingFailed -= OnZippingFailed;

            ProgressBarVisible = false;
            ProgressIndeterminate = false;
            IsDataBackupEnable = true;
            // This matches ExportTypeChange: the day field stays locked for Backup and opens again
            // for the other modes.
            IsDataBackupNumberOfDaysEnable = ExportType != AppControl.ExportMode.Backup;
            // A null exception still resets the dialog, but no message is shown.
            if (ex != null)
            {
                string message = string.Format(Catalog.GetString("Cannot save data backup: {0}"), ex.Message);
                ShowErrorMessage(message);
            }
        }
    }
}
