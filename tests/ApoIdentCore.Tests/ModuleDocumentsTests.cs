/*
 * Drives a connected application control through its document and maintenance features and checks
 * what comes out: the stored validation PDF and the place it opens at, the substance and
 * additional-test PDFs, licence text and update certificate, the operator in a report, resetting
 * references, a user substance that survives a reload, import of data-exchange requests and a
 * support backup zip. Tests that open a document first call LogXdgOpen, so the request lands in a
 * log file instead of a viewer. They then read the logged URI back, and PdfText extracts the PDF's
 * text with pdftotext for content checks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.Reporting.ReportData;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using static Obrinex.ApoIdentCore.SectionManager.Substance.SubstancePdfs;

namespace ApoIdentCore.Tests
{
  /// <summary>
  /// The module documents, About, operator, Reset, user substances, data exchange and data backup
  /// of a connected ApoIdent core; what is handed to xdg-open is logged by a stand-in script.
  /// </summary>
  public sealed partial class AnalysisServerTests
  {
    /// <summary>
    /// Folder of expected files under the test output directory; stored and opened documents are
    /// compared byte for byte against these.
    /// </summary>
    static readonly string IDENT_DATA = Path.Combine(AppContext.BaseDirectory, "data", "ident");

    [Fact]
    public void ValidationDocumentIsStoredAndOpensAtTheSelectedClassification()
    {
      // Must come before the open request so that the logging script is already first on PATH when
      // the document is handed over.
      string opened = LogXdgOpen();
      var control = Connect(Path.Combine(REFERENCES, "SUB_002.csv"));
      string file = control.FileSystem.GetValidationFile(AnalysisType.Identification, "Pharmaceutical substances");
      Assert.Equal(File.ReadAllBytes(Path.Combine(IDENT_DATA, "validation.pdf")), File.ReadAllBytes(file));

      control.SelectNewSubstance("Paracetamol", false);
      // Selection completes asynchronously, and the validation document opens at the selected
      // substance's classification, so waiting here ensures the fragment names the right one.
      WaitFor(() => control.SubstanceManager.SubstancesCatalog.Substance?.Id == "SUB_002");
      control.ShowSubstanceValidation();
      // The script renames a finished temp file into place, so once the log exists it holds the
      // whole argument.
      WaitFor(() => File.Exists(opened));
      // The expected argument is the stored file's absolute URI plus a fragment naming the
      // classification section of the selected substance.
      Assert.Equal(new Uri(file).AbsoluteUri + "#sect:classificationCL_002", File.ReadAllText(opened).Trim());
    }

    [Fact]
    public void HelpListsTheStandInsSubstancesAndItsAdditionalTests()
    {
      string opened = LogXdgOpen();
      var control = Connect(Path.Combine(REFERENCES, "SUB_001.csv"));
      // Waits until the substance PDFs are no longer being updated before one is requested.
      WaitFor(() => !control.SubstanceManager.Pdfs.IsUpdatingSubstancePdfs);

      control.ShowSubstancePdf(PdfListType.Available);
      WaitFor(() => File.Exists(opened));
      string list = PdfText(File.ReadAllText(opened).Trim().Replace("file://", string.Empty));
      Assert.All(new[] { "Lactose monohydrate", "Paracetamol", "Ascorbic acid", "Talc", "Cannabis flower" }, name => Assert.Contains(name, list));

      // Removing the log makes the next WaitFor wait for the next open rather than succeed at once
      // on the previous one.
      File.Delete(opened);
      control.ShowAdditionalTestPdf(AnalysisType.Identification);
      WaitFor(() => File.Exists(opened));
      Assert.Equal(File.ReadAllBytes(Path.Combine(IDENT_DATA, "additional_tests.pdf")), File.ReadAllBytes(File.ReadAllText(opened).Trim().Replace("file://", string.Empty)));

      // The stand-in has no update changes: the code's own message.
      control.ShowSubstancePdf(PdfListType.Added);
      Assert.Equal("For this update 'Substance and Batch Maintenance' is not available.", control.DocumentManager.ErrorMessage);
    }

    [Fact]
    public void AboutShowsTheFinderTheModuleLicenceAndTheCertificateOfTheServersVersion()
    {
      string opened = LogXdgOpen();
      var control = Connect(Path.Combine(REFERENCES, "SUB_001.csv"));
      Assert.Equal("SIM00001", control.MeasurementManager.Finder.Serial);
      Assert.Equal(File.ReadAllText(Path.Combine(IDENT_DATA, "license.txt")).Trim(), control.GetLicenseText(AnalysisType.Identification));

      // Only the returned flag and the opened PDF's text are checked; the text must contain the
      // server's version string.
      Assert.True(control.DocumentManager.ShowUpdateCertificate(AnalysisType.Identification));
      WaitFor(() => File.Exists(opened));
      Assert.Contains("3.1-A-B", PdfText(File.ReadAllText(opened).Trim().Replace("file://", string.Empty)));
    }

    [Fact]
    public void TheOperatorTypedAppearsInTheNextReportAndResetDropsTheReferences()
    {
      var control = Connect(Path.Combine(REFERENCES, "SUB_001.csv"));
      control.SetOperatorName("Anna Muster");
      // A measurement is taken after the operator is set; the report data built from the control
      // afterwards must carry that name.
      Assert.True(Measure(control, "Lactose monohydrate").TruePositive);
      Assert.Equal("Anna Muster", new ReportInfo(control).Operator);

      // The measurement leaves a finder externally referenced; ResetReferences must clear that
      // flag.
      Assert.True(control.MeasurementManager.Finder.IsAnyFinderExternalReferenced);
      control.ResetReferences();
      Assert.False(control.MeasurementManager.Finder.IsAnyFinderExternalReferenced);
    }

    [Fact]
    public void UserSubstanceIsListedSelectableAndKeptAcrossARestart()
    {
      var control = Connect(Path.Combine(REFERENCES, "SUB_001.csv"));
      var profile = control.ProfileManager.CurrentProfile;
      // The archive exists before the extension is saved, so the reload further down can find it
      // through ArchiveDirPath.
      control.PharmacyManager.CreateArchive(profile);
      var classification = new IdentClassification { Id = "U1", Name = "Ringelblumenblüten", ClassificationType = ClassificationType.EP_FHR_M8 };
      classification.Substances.Add(new IdentSubstance { Id = "U1", IsVisible = true, PrimaryDefaultName = "Ringelblumenblüten", PrimaryLatinName = "Calendulae flos" });
      profile.ModelExtension.ModelClass.Classifications.Add(classification);
      // Rebuilt after the classification list changed, so the new classification and substance can
      // be resolved.
      profile.ModelExtension.ModelClass.InitResolver();
      profile.SaveModelExtension();
      // Selecting by name below only works once the catalogue knows the user substance, which this
      // dialog close is relied on to pass on.
      control.CloseAdditionalSubstancesDialog();

      var catalog = control.SubstanceManager.SubstancesCatalog;
      control.SelectNewSubstance("Ringelblumenblüten", false);
      WaitFor(() => catalog.Substance?.Id == "U1");
      // A user substance added this way has no model data, so it must not count as NIR-measurable.
      Assert.False(catalog.IsSelectedSubstanceNirMeasurable);

      // A restart reads the profile's extension from its archive and refreshes the catalogue.
      var restarted = new Obrinex.ApoIdentCommon.ApoConfig.ProfileSettings { Name = profile.Name, ArchiveDirPath = profile.ArchiveDirPath };
      restarted.CheckMissingArchive();
      restarted.LoadCacheData(false);
      // The new settings object shares only name and archive path with the profile, so the
      // substance can only come from what was saved to disk.
      catalog.RefreshUserDefinedSubstances(restarted.ModelExtension.ModelClass);
      Assert.Contains("Ringelblumenblüten", catalog.AutoCompletionEntries.Select(e => e.SubstanceName));
    }

    [Fact]
    public void ExchangeRequestIsPickedUpAndItsSubstanceSelectedWithItsData()
    {
      var control = Connect(Path.Combine(REFERENCES, "SUB_002.csv"));
      var profile = control.ProfileManager.CurrentProfile;
      profile.ExchangeData = DataExchange.Create(ProtocolType.Lennartz);
      profile.ExchangeData.WorkingDirPath = Directory.CreateDirectory(Path.Combine(dir, "exchange")).FullName;
      // One semicolon-separated request: its first field is the key, its third the substance id,
      // its fifth the batch and its last field the operator, which is what the asserts below read
      // back.
      File.WriteAllText(Path.Combine(dir, "exchange", "4711-Out.txt"), "4711;Paracetamol;SUB_002;Fagron;B-1;Verfall;31.12.2027;1234567;Meier\n");

      // With a single request in the working directory, import selects it directly as a
      // third-party selection.
      control.ImportExchangeData();
      var catalog = control.SubstanceManager.SubstancesCatalog;
      Assert.Equal(SubstanceSelectionType.ThirdParty, catalog.SelectionType);
      Assert.Equal("SUB_002", catalog.Substance.Id);
      Assert.Equal("Meier", control.PharmacyManager.Operator.GetEntryValue());
      Assert.Equal("B-1", control.SpecimenManager.Batch.GetEntryValue());
    }

    [Fact]
    public void CancellingTheChoiceBetweenExchangeRequestsKeepsTheCurrentOne()
    {
      var control = Connect(Path.Combine(REFERENCES, "SUB_002.csv"));
      var profile = control.ProfileManager.CurrentProfile;
      profile.ExchangeData = DataExchange.Create(ProtocolType.Lennartz);
      profile.ExchangeData.WorkingDirPath = Directory.CreateDirectory(Path.Combine(dir, "exchange")).FullName;
      File.WriteAllText(Path.Combine(dir, "exchange", "4711-Out.txt"), "4711;Paracetamol;SUB_002;Fagron;B-1;Verfall;31.12.2027;1234567;Meier\n");
      // A second request means the import has two data sets to choose between.
      File.WriteAllText(Path.Combine(dir, "exchange", "4712-Out.txt"), "4712;Lactose monohydrate;SUB_001;Fagron;B-2;Verfall;31.12.2027;7654321;Meier\n");

      control.ImportExchangeData();
      var keys = profile.ExchangeData.Select(x => x.Key).ToList();
      // The first key is made current, then the selection view is closed with false while the
      // second set is passed; the current key must stay on the first.
      profile.ExchangeData.CurrentDataSetKey = keys[0];
      control.CloseDataExchangeSelectionView(false, profile.ExchangeData[keys[1]]);
      Assert.Equal(keys[0], profile.ExchangeData.CurrentDataSetKey);
    }

    [Fact]
    public void DataBackupHoldsTheConfigurationTheLogAndTheServersLogs()
    {
      var control = Connect(Path.Combine(REFERENCES, "SUB_001.csv"));
      string zip = Path.Combine(dir, "support.zip");
      bool finished = false;
      EventHandler on_finished = (s, e) => finished = true;
      // The event is static, so the handler is removed after the wait to keep it from firing in
      // later tests.
      AppControl.ZippingFinished += on_finished;
      // The log.txt entry expected in the zip belongs to this logger, which is open on the config
      // directory while the backup runs.
      using (new Obrinex.Common.Logging(control.FileSystem.ConfigDir))
      {
        control.SaveDataBackup(zip, AppControl.ExportMode.CustomerSupport, 7);
        WaitFor(() => finished);
      }
      AppControl.ZippingFinished -= on_finished;

      using var archive = ZipFile.OpenRead(zip);
      // Entry names are sorted, so the check does not depend on the order the zip writes them in.
      Assert.Equal(new[] { "ApoIdent.config.xml", "ident_module.log", "log.txt", "quantifier_module.log" }, archive.Entries.Select(e => e.FullName).Order());
    }

    /// <summary>
    /// Puts a script first on PATH that writes its arguments, one a line, to the file returned.
    /// </summary>
    string LogXdgOpen()
    {
      string bin = Directory.CreateDirectory(Path.Combine(dir, "bin")).FullName;
      string log = Path.Combine(dir, "xdg-open.log");
      // The script writes to a temp file and then moves it, so a reader never sees a half-written
      // log.
      File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\nprintf '%s\\n' \"$@\" > " + log + ".tmp && mv " + log + ".tmp " + log + "\n");
      // Without the execute bit the shell would not run the script when it is found on PATH.
      File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
      // Prepending makes this script shadow any installed xdg-open; the change stays in the
      // process environment for the rest of the run.
      Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
      return log;
    }

    static string PdfText(string pdf)
    {
      // "-" makes pdftotext write the text to standard output; ArgumentList passes the path as one
      // argument, without quoting.
      var info = new ProcessStartInfo("pdftotext") { ArgumentList = { pdf, "-" }, RedirectStandardOutput = true };
      using var process = Process.Start(info);
      return process.StandardOutput.ReadToEnd();
    }
  }
}
