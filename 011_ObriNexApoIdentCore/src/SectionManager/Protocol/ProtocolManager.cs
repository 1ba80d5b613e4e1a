/*
 * Drives saving, showing, printing and exporting of the test report (protocol). Other sections set
 * the three completeness flags. When all three are true and the report is unsaved, the check
 * methods ask the user through SaveResponseNeeded, and EndCheckProtocolSaveState turns the reply
 * into continue or stop, saving on Yes. SaveProtocol writes the XML file, an optional CSV spectrum
 * and the profile cache, appends a certificate PDF when one is set, raises ProtocolSaved and, for
 * third-party selections, exports the PDF once through the profile's exchange data. Errors in
 * saving, appending, showing, printing and exporting are caught and stored in Exception,
 * ErrorTitle and ErrorMessage, and the method returns false.
 */
using Obrinex.Unix;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore.Remoting;
using Obrinex.ApoIdentCore.Reporting.Protocol;
using Obrinex.ApoIdentCore.Reporting.ReportData;
using Obrinex.ApoIdentCore.Reporting.LabelPrint;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.GuiExtensions.Dialog;
using Obrinex.SGS;
using Obrinex.Spectroscopy.IO;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;

namespace Obrinex.ApoIdentCore.SectionManager.Protocol
{
    public class ProtocolManager : ISectionManager
    {
        /// <summary>
        /// Starts as true, so FinishDataExchange returns at its early check until Reset sets it to
        /// false.
        /// </summary>
        bool data_exchanged_success;
        /// <summary>
        /// Set once the certificate PDF is joined to the current report so AppendReport does not
        /// append it twice; SaveProtocol and ResetCertificate clear it.
        /// </summary>
        bool _certificate_is_appended;
        public ProtocolManager(ProfileManager profileManager, LabelPrinterSettings settings)
        {
            data_exchanged_success = true;
            PrinterSettings = settings;
            ProfileManager = profileManager;
            ErrorMessage = string.Empty;
            ErrorTitle = string.Empty;
            ProtocolCertificate = string.Empty;
        }

        public event EventHandler DemoVersionDetected = null;
        public event EventHandler DataExchangeSaved = null;
        public event EventHandler ProtocolSaved = null;
        public event EventHandler DataExchangeSuccessStateChanged = null;

        /// <summary>
        /// A delegate field, not an event, so the owner assigns one handler directly; with no
        /// handler assigned, no reminder is shown but false is still returned.
        /// </summary>
        public ApoUpdateHandler SaveResponseNeeded = null;

        /// <summary>
        /// Checks whether the protocol still needs to be saved. If so, the user is asked
        /// via SaveResponseNeeded what to do with the unsaved protocol; the follow_up
        /// action is handed over with that request.
        /// </summary>
        /// <param name="control">The application control</param>
        /// <param name="follow_up">An action to execute after the protocol is saved or ignored</param>
        /// <returns>True if nothing has to be saved; false if the user has been asked.
        /// </returns>
        public bool CheckProtocolSaveState(AppControl control, Action follow_up)
        {
            // first check if protocol is complete
            if (!AreSpecimenDataComplete) { return true; }
            if (!AreResultDataComplete) { return true; }
            if (!ArePharmacyDataComplete) { return true; }

            // Okay protocol is complete
            // has it already been saved?
            if (IsProtocolSaved)
            {
                // nothing to do
                return true;
            }

            UpdateArgs update_args = new UpdateArgs();
            update_args.DialogArgs.StandardDialogType = StandardDialogType.RemindSaveDialog;
            update_args.DialogArgs.Message = Catalog.GetString("Last changes to the report have not been saved yet.\nDo you want to save them now?");
            update_args.DialogArgs.Title = Catalog.GetString("Note about saving");
            update_args.FollowAction = follow_up;
            SaveResponseNeeded?.Invoke(update_args);
            return false;
        }
        /// <summary>
        /// Runs the same completeness and saved checks as CheckProtocolSaveState but asks nothing:
        /// it returns true when the report is incomplete or already saved, and false when a
        /// complete report is unsaved.
        /// </summary>
        public bool CanStartNewTask()
        {

            if (!AreSpecimenDataComplete) { return true; }
            if (!AreResultDataComplete) { return true; }
            if (!ArePharmacyDataComplete) { return true; }

            // Okay protocol is complete
            // has it already been saved?
            if (IsProtocolSaved)
            {
                // nothing to do
                return true;
            }
            return false;
        }

        /// <summary>
        /// First half of a two-step check: it raises the same reminder as CheckProtocolSaveState
        /// but without a follow-up action, and the caller passes the user's reply to
        /// EndCheckProtocolSaveState.
        /// </summary>
        public bool StartCheckProtocolSaveState(AppControl control)
        {
            // first check if protocol is complete
            if (!AreSpecimenDataComplete) { return true; }
            if (!AreResultDataComplete) { return true; }
            if (!ArePharmacyDataComplete) { return true; }

            // Okay protocol is complete
            // has it already been saved?
            if (IsProtocolSaved)
            {
                // nothing to do
                return true;
            }

            UpdateArgs update_args = new UpdateArgs();
            update_args.DialogArgs.StandardDialogType = StandardDialogType.RemindSaveDialog;
            update_args.DialogArgs.Message = Catalog.GetString("Last changes to the report have not been saved yet.\nDo you want to save them now?");
            update_args.DialogArgs.Title = Catalog.GetString("Note about saving");
            SaveResponseNeeded?.Invoke(update_args);
            return false;
        }

        public bool EndCheckProtocolSaveState(AppControl control, DialogRespnseType result)
        {
            // None, and any reply not listed in the switch, returns true, so a dialog that gives
            // no answer lets the caller go on.
            if (result == DialogRespnseType.None) { return true; }

            bool continuing = true;
            // No continues without saving, Cancel and Close stop, and Yes continues only if the
            // save succeeds.
            switch (result)
            {
                case DialogRespnseType.No:
                    // do nothing
                    continuing = true;
                    break;
                case DialogRespnseType.ResponseCancel:
                    continuing = false;
                    break;
                case DialogRespnseType.ResponseClose:
                    continuing = false;
                    break;
                case DialogRespnseType.ResponseYes:
                    // Passing is_last_chance as true makes FinishDataExchange show the final
                    // export message instead of the one saying edits are still possible.
                    continuing = SaveProtocol(control, true);
                    break;
                default:
                    return true;
            }
            return continuing;
        }

        /// <summary>
        /// Writes the report files for the current profile; it throws when the archive directory is
        /// missing, and SaveProtocol turns that into an error message.
        /// </summary>
        void CreateReport(AppControl control)
        {
            ProfileSettings profile_settings = ProfileManager.CurrentProfile;
            if (string.IsNullOrEmpty(profile_settings.ArchiveDirPath) ||
                !Directory.Exists(profile_settings.ArchiveDirPath))
            {
                throw new Exception(Catalog.GetString("Archive directory does not exist or permission is denied."));
            }

            // Creates the year subfolder inside the archive; CreateDirectory does nothing if the
            // folder already exists.
            Directory.CreateDirectory(profile_settings.ArchiveYearDirPath);

            ReportInfo old_report_info = null;

            // The previous report info is kept only when a report object exists, so its files can
            // be removed once the new info has been built.
            if (CurrentReport != null)
            {
                old_report_info = CurrentReportInfo;
            }

            CurrentReportInfo = new ReportInfo(control);

            if (old_report_info != null)
            {
                // The old PDF and XML files are deleted, and the CSV only for NIR-measurable
                // substances, which is the same condition under which a CSV is written.
                File.Delete(old_report_info.PdfFileFullName);
                File.Delete(old_report_info.XmlFileFullName);
                if (SubstancesCatalog.IsSelectedSubstanceNirMeasurable)
                {
                    File.Delete(old_report_info.CsvFileFullName);
                }
            }

            CurrentReport = new GenericProtocol(CurrentReportInfo);

            // The XML and, when the substance is NIR-measurable, the spectrum CSV are written to
            // names derived from the profile.
            ReportInfo.Write(CurrentReportInfo, CurrentReportInfo.GetProtocolXmlFileName(ProfileManager));
            if (SubstancesCatalog.IsSelectedSubstanceNirMeasurable)
            {
                CSV.Write(CurrentReportInfo.Spectrum, CurrentReportInfo.GetProtocolCsvFileName(ProfileManager));
            }

            ProfileManager.CurrentProfile.SaveCacheData();

            // Set last, so any exception above leaves the report unsaved and a later SaveProtocol
            // call tries again.
            IsProtocolSaved = true;
        }

        public bool SaveProtocol(AppControl control, bool is_last_chance = false)
        {
            // A saved report returns true at once, without raising ProtocolSaved or running the
            // export again.
            if (IsProtocolSaved) { return true; }

            // In the demo version only a notice is raised; the save still goes ahead.
            if (ProfileManager.IsDemoVersion)
            {
                DemoVersionDetected?.Invoke(this, EventArgs.Empty);
            }

            // Both flags are cleared first, so a failure partway through leaves SaveSuccess false
            // and the certificate free to be appended on the next attempt.
            SaveSuccess = false;
            _certificate_is_appended = false;
            try
            {
                CreateReport(control);

                // The certificate is appended only after CreateReport, because AppendReport joins
                // it onto the PDF path of the new report info.
                if (!string.IsNullOrEmpty(ProtocolCertificate))
                {
                    AppendReport();
                }

                SaveSuccess = true;
            }
            catch (Obrinex.PdfLib.PdfLayoutException pdf_layout_exception)
            {
                Exception = pdf_layout_exception;
                ErrorTitle = Catalog.GetString("Cannot save test report");
                ErrorMessage = string.Format(Catalog.GetString("Error while creating file: {0}"), pdf_layout_exception.Message);
                ErrorMessage += Catalog.GetString("\n\nThe most common reason for this error is a too extensive text the field \"Additional Tests\". Please check the input.");
            }
            catch (Exception exception)
            {
                Exception = exception;
                ErrorTitle = Catalog.GetString("Cannot save test report");
                ErrorMessage = string.Format(Catalog.GetString("Error while saving file: {0}"), exception.Message);
                ErrorMessage += Catalog.GetString("\n\nPlease check if the archive directory exists and that you have write access to it. Another cause for this problem might be an open test report.");
            }

            // Raised after both success and failure so listeners can read SaveSuccess and the
            // error fields.
            ProtocolSaved?.Invoke(this, EventArgs.Empty);


            // The export runs only after a successful save, and its result becomes the method's
            // result; for example, saved files with a failed export return false.
            if(SaveSuccess)
            {
                SaveSuccess = FinishDataExchange(control.ResultManager.GetTypeOfAdditionalTest(), is_last_chance);
            }

            return SaveSuccess;
        }

        public bool AppendReport()
        {
            // A repeated call after a successful append returns true without touching the PDF
            // again.
            if (_certificate_is_appended) { return true; }

            try
            {
                // Joins the file given by ProtocolCertificate onto the report's PDF file.
                Obrinex.PdfLib.Pdf.AppendPdfFile(CurrentReportInfo.PdfFileFullName, ProtocolCertificate);
                _certificate_is_appended = true;
                return true;
            }
            catch (Exception exception)
            {
                Exception = exception;
                ErrorTitle = Catalog.GetString("Error showing test report");
                ErrorMessage = string.Format(Catalog.GetString("Cannot show report: {0}"), exception.Message);
                return false;
            }
        }

        bool FinishDataExchange(string type_of_additional_test, bool is_last_chance)
        {
            // export data if substance was selected from an exchange region
            if (SubstancesCatalog.SelectionType != SubstanceSelectionType.ThirdParty) { return true; }

            try
            {
                // transfer PDF report to selected remote application
                if (DataExchangeSuccess) { return true; }
                ProfileManager.CurrentProfile.ExchangeData.ExportFile(CurrentReportInfo.PdfFileFullName);

                // Before the last chance, the user is told that edits are still possible.
                // Quantification reports mention only the comment field; other reports also name
                // the additional-test field from type_of_additional_test.
                if (!is_last_chance)
                {
                    if (SubstancesCatalog.AnalysisType != Obrinex.AnalysisModule.AnalysisType.Quantification)
                    {
                        DataExchangeMessage = string.Format(Catalog.GetString("The data import for '{0}' is successfully finished. " +
                                                                              "You can still do some changes in the fields 'comment' or '{1}' before you " +
                                                                              "integrate the report in the '{0}'-application."), 
                                                            ProfileManager.CurrentProfile.ExchangeData.ApplicationName, type_of_additional_test);
                    }
                    else
                    {
                        DataExchangeMessage = string.Format(Catalog.GetString("The data import for '{0}' is successfully finished. " +
                                                                              "You can still do some changes in the field 'comment'."), 
                                                            ProfileManager.CurrentProfile.ExchangeData.ApplicationName);
                    }
                }
                else
                {
                    // On the last chance, the message only says that the report can now be
                    // integrated into the remote application.
                    DataExchangeMessage = string.Format(Catalog.GetString("The data import for '{0}' is successfully finished and you may " +
                                                                          "now integrate the report in the '{0}'-application."), 
                                                        ProfileManager.CurrentProfile.ExchangeData.ApplicationName);

                }
                // Marks the export as done, so later calls return at the early check until Reset
                // clears the flag.
                DataExchangeSuccess = true;
            }
            catch (Exception exception)
            {
                Exception = exception;
                ErrorTitle = Catalog.GetString("Error exchanging data");
                ErrorMessage = string.Format(Catalog.GetString("Cannot finish data import for '{0}': {1}"),
                                             ProfileManager.CurrentProfile.ExchangeData.ApplicationName, exception.Message);
            }

            // Raised on both success and failure; the return value tells which one happened.
            DataExchangeSaved?.Invoke(this, EventArgs.Empty);
            return DataExchangeSuccess;
        }

        public bool ShowProtocol()
        {
            try
            {
                // CurrentReport is null after DiscardReport, so calling this before a save ends in
                // the catch and returns false with an error.
                CurrentReport.Show();
                return true;
            }
            catch (Exception exception)
            {
                Exception = exception;
                ErrorTitle = Catalog.GetString("Error showing test report");
                ErrorMessage = string.Format(Catalog.GetString("Cannot show report: {0}"), exception.Message);
                return false;
            }
        }

        public bool PrintProtocol()
        {
            try
            {
                CurrentReport.Print();
                return true;
            }
            catch (Exception exception)
            {
                Exception = exception;
                ErrorTitle = Catalog.GetString("Error printing test report");
                ErrorMessage = string.Format(Catalog.GetString("Cannot print report: {0}"), exception.Message);
                ErrorMessage += Catalog.GetString("\nPlease check the printer settings on your computer.");
                return false;
            }
        }

        /// <summary>
        /// Only available on Windows, as the attribute marks; on failure the full exception is also
        /// written to the console.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public bool LabelPrint()
        {
            try
            {
                LabelPrinter.Print(PrinterSettings, CurrentReportInfo);
                return true;
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error label print: " + exception.ToString());
                Exception = exception;
                ErrorTitle = Catalog.GetString("Error printing test report");
                ErrorMessage = string.Format(Catalog.GetString("Cannot print label: {0}"), exception.Message);
                ErrorMessage += Catalog.GetString("\nPlease check the printer settings on your computer and in the Apo-Ident preferences dialog.");
                return false;
            }
        }

        public void UpdateAfterSubstanceSelection(SubstancesCatalog substances_catalog)
        {
            SubstancesCatalog = substances_catalog;
        }

        public void Clear()
        {
            // Clear and Reset do the same work in this manager.
            Reset();
        }

        public void Reset()
        {
            SaveSuccess = false;
            // Setting this to false raises DataExchangeSuccessStateChanged if it was true, so the
            // next third-party save exports again.
            DataExchangeSuccess = false;
            // Dropping the catalog makes IsComplete false until a new substance is selected.
            SubstancesCatalog = null;
            DiscardReport();
        }

        public void ResetCertificate()
        {
            _certificate_is_appended = false;
            // Emptying the certificate stops SaveProtocol from appending one until a new path is
            // set.
            ProtocolCertificate = string.Empty;
        }

        public void DiscardReport()
        {
            CurrentReport = null;
            // Clearing the saved flag makes the save-state checks ask the user again once all
            // three data flags are complete.
            IsProtocolSaved = false;

            CurrentReport = null;
            CurrentReportInfo = null;
            ResetCertificate();
        }

        public bool IsComplete
        {
            get
            {
                // Needs a selected substance as well as all three section completeness flags.
                return SubstancesCatalog != null &&
                    AreResultDataComplete &&
                    AreSpecimenDataComplete &&
                    ArePharmacyDataComplete;
            }
        }

        public bool DataExchangeSuccess
        {
            get { return data_exchanged_success; }
            set 
            {
                // Equal values return early, so the change event fires only on a real flip.
                if (data_exchanged_success == value) { return; }
                data_exchanged_success = value;
                DataExchangeSuccessStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public DialogRespnseType SaveResponse { get; set; }

        // state variables
        public bool AreSpecimenDataComplete { get; set; }
        public bool AreResultDataComplete { get; set; }
        public bool ArePharmacyDataComplete { get; set; }
        /// <summary>
        /// Set by CreateReport and cleared by DiscardReport; the save-state checks and SaveProtocol
        /// read it to decide whether anything is left to save.
        /// </summary>
        public bool IsProtocolSaved { get; set; }

        public LabelPrinterSettings PrinterSettings { get; private set; }

        ProfileManager ProfileManager { get; set; }
        SubstancesCatalog SubstancesCatalog { get; set; }

        GenericProtocol CurrentReport { get; set; }
        ReportInfo CurrentReportInfo { get; set; }

        public Exception Exception { get; private set; }
        public string ErrorMessage { get; private set; }
        public string ErrorTitle { get; private set; }
        public string DataExchangeMessage { get; private set; }
        /// <summary>
        /// After a SaveProtocol call this holds the combined outcome of saving and exporting.
        /// </summary>
        public bool SaveSuccess { get; set; }    
        /// <summary>
        /// When non-empty, SaveProtocol appends this certificate to the report PDF;
        /// ResetCertificate empties it again.
        /// </summary>
        public string ProtocolCertificate { get; set; }
        public bool HasCertificate => !string.IsNullOrEmpty(ProtocolCertificate);
    }
}
