/*
 * Tests that drive AppControl through whole measurement cycles and check what they leave behind:
 * report PDFs read back as text, labels and the expiry list printed to the cups-pdf queue, the
 * ranking list, and the archive loader with its searches. Each test connects with
 * ConnectWithArchive, measures a reference spectrum, then calls FillIn to set operator, batch and
 * expiry before saving or printing. Output is found on disk by the random batch name, and
 * command-line tools are run through Run to inspect it. PrintToCupsPdf has to run before anything
 * opens the print dialog.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdent.Helpers;
using Obrinex.ApoIdent.Models;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.IO;
using Obrinex.ApoIdentCore.Reporting.ExpiryListPrint;
using Obrinex.ApoIdentCore.Reporting.LabelPrint;
using Obrinex.ApoIdentCore.Reporting.RankingList;

namespace ApoIdentCore.Tests
{
  /// <summary>
  /// Test reports, labels, the ranking list and the archive after a result of the servers'
  /// stand-in. Printing needs CUPS with the cups-pdf queue "PDF" (tests/Pdf.Tests/start-cups.sh);
  /// a gtklp stand-in chooses that queue.
  /// </summary>
  public sealed partial class AnalysisServerTests
  {
    [Fact]
    public void ReportOfAMatchIsSavedWithItsFieldsAndPlotsShownAndPrinted()
    {
      // The returned path is a file that receives the path of the document once it is opened,
      // checked after ShowProtocol below.
      string opened = LogXdgOpen();
      PrintToCupsPdf();
      var control = ConnectWithArchive(Path.Combine(REFERENCES, "SUB_001.csv"));
      string batch = Batch();
      Assert.True(Measure(control, "Lactose monohydrate").TruePositive);
      FillIn(control, batch, "Visual check ok", "Melting point conforms");
      control.SaveProtocol();
      // On failure the message carries the manager's error text and exception, so the cause shows
      // in the test output.
      Assert.True(control.ProtocolManager.SaveSuccess, control.ProtocolManager.ErrorMessage + control.ProtocolManager.Exception);

      string pdf = Report(batch);
      string text = PdfText(pdf);
      Assert.All(new[] { "Lactose monohydrate", "Operator name: Anna Muster", batch, "12/31/2027", "Visual check ok", "Melting point conforms",
        "Result NIR:", "OK", "Valuation: 100.0%", "Ident Module 3.1.2-A-B" }, part => Assert.Contains(part, text));
      // pdfimages lists one row per image with its type in the third field; counting only rows
      // whose type is image leaves out the header rows and soft masks, so exactly two images must
      // be embedded.
      Assert.Equal(2, Run("pdfimages", "-list", pdf).Split('\n').Count(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(2) == "image"));

      control.ShowProtocol();
      WaitFor(() => File.Exists(opened));
      Assert.Equal(pdf, File.ReadAllText(opened).Trim());

      control.PrintProtocol();
      // The printout is found by batch name once the queue is empty; pdfinfo must report a single
      // page.
      Assert.Contains("Pages:           1", Run("pdfinfo", Printout(batch)));
    }

    [Fact]
    public void ReportWhoseArchiveEntryCannotBeWrittenIsNotSaved()
    {
      var control = ConnectWithArchive(Path.Combine(REFERENCES, "SUB_001.csv"));
      Assert.True(Measure(control, "Lactose monohydrate").TruePositive);
      FillIn(control, Batch(), null, null);
      // A file stands where the archive's folder of report entries goes.
      string entries = control.ProfileManager.CurrentProfile.ArchiveQueryDirPath;
      if (Directory.Exists(entries))
        Directory.Delete(entries, true);
      Directory.CreateDirectory(Path.GetDirectoryName(entries));
      File.WriteAllText(entries, "");

      control.SaveProtocol();
      // Both flags stay false and the error title names the failed save.
      Assert.False(control.ProtocolManager.SaveSuccess);
      Assert.False(control.ProtocolManager.IsProtocolSaved);
      Assert.Equal("Cannot save test report", control.ProtocolManager.ErrorTitle);
    }

    [Fact]
    public void StartAfterAChangedSavedReportGoesOnWithDoNotSaveAndStopsWithCancel()
    {
      var control = ConnectWithArchive(Path.Combine(REFERENCES, "SUB_001.csv"));
      Assert.True(Measure(control, "Lactose monohydrate").TruePositive);
      FillIn(control, Batch(), null, null);
      control.SaveProtocol();
      Assert.True(control.ProtocolManager.IsProtocolSaved);
      // The core's updates go to the notifications of ApoIdent's main window, which open the note.
      var notifications = new NotificationManager(control);
      control.UpdateGuiNeeded += notifications.AddMessage;
      // The first pass answers the note with Do not save, the second with Cancel.
      foreach (bool do_not_save in new[] { true, false })
      {
        // A new operator name changes the saved report, which makes the next start raise the
        // saving note; the two passes use different names so the report changes again in the
        // second pass.
        control.SetOperatorName(do_not_save ? "Max Muster" : "Eva Muster");
        var result = control.ResultManager.IdentificationResult;
        int classified = Classified();
        control.StartMeasuringCycleByGuiButton(true);
        WaitFor(() => notifications.CurrentDialogViewModel is RemindSavingViewModel);
        var note = (RemindSavingViewModel)notifications.CurrentDialogViewModel;
        Assert.Equal("Note about saving", note.Title);
        (do_not_save ? note.CloseWithoutSaveCommand : note.CancelActionCommand).Execute(null);
        // Gives the chosen command time to act before the Busy check, so the wait does not end
        // before a new cycle has begun.
        Thread.Sleep(1500);
        WaitFor(() => !control.GlobalStates.Busy && control.ResultManager.IdentificationResult != null);
        // Only Do not save lets the cycle run, giving a new result object and one more Classify
        // request; Cancel keeps both unchanged.
        Assert.Equal(do_not_save, control.ResultManager.IdentificationResult != result);
        Assert.Equal(classified + (do_not_save ? 1 : 0), Classified());
      }

      // The stand-in's log of the Classify requests.
      int Classified()
      {
        // Locked because the log is written while the test reads it; splitting on the marker gives
        // one piece more than its count, hence the minus one.
        lock (server.Output)
          return server.Output.ToString().Split("Classify for").Length - 1;
      }
    }

    [Fact]
    public void ReportOfANoMatchAsksForIdentityTestsAndItsLabelIsTheIdentModules()
    {
      var control = ConnectWithArchive(Path.Combine(REFERENCES, "SUB_001.csv"));
      string batch = Batch();
      Assert.False(Measure(control, "Paracetamol").TruePositive);
      FillIn(control, batch, "Returned", "TLC: different Rf");
      SelectLabelPrinter(control);
      control.LabelPrintProtocol();

      string text = PdfText(Report(batch));
      Assert.All(new[] { "negative", "The sample has not been identified as:", "Identity tests:", "TLC: different Rf", "Conclusion:" }, part => Assert.Contains(part, text));
      string label = PdfText(Printout(batch));
      Assert.Contains(batch, label);
      Assert.DoesNotContain("THC", label);
    }

    [Fact]
    public void QuantifierReportHoldsContentsClassAndDocumentationAndItsLabelTheContents()
    {
      var control = ConnectWithArchive(Cannabis());
      string batch = Batch();
      control.SelectNewSubstance("Cannabis flower", false);
      // Waits until the catalog holds the substance with Id PLSA_001 and a NIR measurement can
      // start.
      WaitFor(() => control.SubstanceManager.SubstancesCatalog.Substance?.Id == "PLSA_001" && control.MeasurementManager.IsNirMeasurable);
      Action<string, bool> document = null;
      // The ??= keeps the first documentation callback raised and ignores later updates.
      control.UpdateGuiNeeded += args => document ??= args.StarteCannabisMeasuring;

      // The documentation dialog holds the start of the measurement; its OK closes it and starts
      // again.
      for (int i = 0; i < 3 && document == null; i++)
      {
        // Up to three starts, each waited out, until the documentation callback has been received.
        control.StartMeasuringCycleByGuiButton(true);
        Thread.Sleep(500);
        WaitFor(() => !control.GlobalStates.Busy);
      }
      // Closes the documentation with the text Flowers ground, then hands the same answer to the
      // callback so the held measurement goes on.
      control.CloseAdditionalTest("Flowers ground", true);
      document("Flowers ground", true);
      for (int i = 0; i < 3 && !control.ResultManager.AnalysisResultExists; i++)
      {
        control.StartMeasuringCycleByGuiButton(false);
        Thread.Sleep(500);
        WaitFor(() => !control.GlobalStates.Busy);
      }
      // The THC value 22 must reappear as THC content: 22% in the report and THC: 22% on the
      // label.
      control.SetTHC("22");
      control.SetCBD("1");
      FillIn(control, batch, "Released", null);
      SelectLabelPrinter(control);
      control.LabelPrintProtocol();

      string text = PdfText(Report(batch));
      Assert.All(new[] { "THC content: 22%", "Cannabis, THC type", "15.0%", "0.5%", "Documentation:", "Flowers ground", "Quantifier Module 1.2.0-Q-A" }, part => Assert.Contains(part, text));
      Assert.Contains("THC: 22%", PdfText(Printout(batch)));
    }

    [Fact]
    public void RankingListPdfListsTheReferencesByRank()
    {
      string opened = LogXdgOpen();
      var control = ConnectWithArchive(Path.Combine(REFERENCES, "SUB_003.csv"));
      var result = Measure(control, "Paracetamol");

      // Opened through the same xdg-open logging as in the first test, so the shown PDF's path is
      // read from that file.
      new RankingListPdf(result, control.MeasurementManager.GetTestId(), ApoIdentInfo.FullVersion, "3.1.2-A-B").Show();
      WaitFor(() => File.Exists(opened));
      string text = PdfText(File.ReadAllText(opened).Trim());
      Assert.Contains("Details of measurement with ID " + control.MeasurementManager.GetTestId(), text);
      // The position of each match's name in the PDF text; none may be missing and the positions
      // must rise in rank order.
      var ranks = result.PcaMatches.Select(match => text.IndexOf(match.ClassificationName)).ToList();
      Assert.Equal("Ascorbic acid", result.PcaMatches[0].ClassificationName);
      Assert.DoesNotContain(-1, ranks);
      Assert.Equal(ranks.Order(), ranks);
    }

    [Fact]
    public void ArchiveLoadsTheSavedReportsSearchesThemAndPrintsTheirExpiryList()
    {
      PrintToCupsPdf();
      var control = ConnectWithArchive(Path.Combine(REFERENCES, "SUB_001.csv"));
      foreach (var (substance, batch, expiry) in new[] { ("Lactose monohydrate", "L-1", "12/31/2027"), ("Paracetamol", "P-1", "03/31/2027") })
      {
        Measure(control, substance);
        FillIn(control, batch, null, "Identity test");
        control.SetExpiryDate(expiry);
        control.SaveProtocol();
      }

      // Sorted by batch so the assertions do not depend on the order the loader returns.
      var reports = ArchivLoader.LoadQueries(control.ProfileManager.CurrentProfile.ArchiveDirPath, new System.IO.Abstractions.FileSystem()).OrderBy(r => r.Batch).ToList();
      Assert.Equal(new[] { "L-1", "P-1" }, reports.Select(r => r.Batch));
      // The expiry strings are month/day/year, so 12/31/2027 becomes 31 December 2027.
      Assert.Equal(new[] { new DateTime(2027, 12, 31), new DateTime(2027, 3, 31) }, reports.Select(r => r.MinExpiryDate));
      // The archive dialog's searches: substance, expiry date, and one without a hit.
      Assert.Equal("P-1", reports.xApplySearch(new ReportInfoFilter { FilterMode = FilterMode.Text, NameContains = "paracetamolum" }).Single().Batch);
      // The range 1 January to 30 June 2027 takes in 31 March 2027 but not 31 December 2027, so
      // only P-1 is found.
      Assert.Equal("P-1", reports.xApplySearch(new ReportInfoFilter { FilterMode = FilterMode.Expire, MinExpireDate = new DateTime(2027, 1, 1), MaxExpireDate = new DateTime(2027, 6, 30) }).Single().Batch);
      Assert.Empty(reports.xApplySearch(new ReportInfoFilter { FilterMode = FilterMode.Text, NameContains = "Ibuprofen" }));

      var list = new ExpiryList("Apotheke am Markt", null);
      for (int i = 0; i < reports.Count; i++)
        list.Add(reports[i], i);
      list.Print();
      // The layout text must show the heading, then row 1 for L-1 and row 2 for P-1; the leading
      // zero of the March month may be dropped.
      Assert.Matches(@"Apotheke am Markt\s+No\..*\s+1\s+Lactose monohydrate.*L-1.*12/31/2027\s+2\s+Paracetamol.*P-1.*0?3/31/2027", Run("pdftotext", "-layout", list.FileName, "-"));
      // The print job is named after the expiry list's file, so its printout is looked up by that
      // name without the extension.
      Assert.True(File.Exists(Printout(Path.GetFileNameWithoutExtension(list.FileName))));
    }

    [Fact]
    public void GermanReportHasTheGermanLayoutAndTheRedBakCircleForNonconformant()
    {
      var control = ConnectWithArchive(Path.Combine(REFERENCES, "SUB_001.csv"));
      var profile = control.ProfileManager.CurrentProfile;
      profile.ReportCountry = ReportCountryType.Germany;
      profile.BakMarking.IsActive = true;
      string batch = Batch();
      Measure(control, "Lactose monohydrate");
      control.SetBakMarking(BAKMarkingState.NONCONFORMANT);
      FillIn(control, batch, null, "Schmelzpunkt entspricht");
      control.SaveProtocol();

      string pdf = Report(batch);
      string text = PdfText(pdf);
      Assert.All(new[] { "Prüfprotokoll zur Feststellung der Identität", "BAK-Kennzeichnung:", "Schmelzpunkt entspricht", "Ergebnis der Prüfung des Zertifikates", "Unterschrift des Prüfenden" }, part => Assert.Contains(part, text));
      // The red circle (0xF20000) beside the marking's label, at 72 dpi.
      string png = Path.Combine(dir, "page");
      // Renders only page 1 at 72 dpi into page.png.
      Run("pdftoppm", "-r", "72", "-f", "1", "-l", "1", "-singlefile", "-png", pdf, png);
      // Every pixel not exactly of that red is painted white and the border trimmed, so the
      // printed width and height measure the red mark alone; both must lie between 2 and 5 pixels.
      Run("convert", png + ".png", "-fill", "white", "+opaque", "#F20000", "-trim", "-format", "%w %h", "info:").Split(' ').ToList()
        .ForEach(size => Assert.InRange(int.Parse(size), 2, 5));
    }

    /// <summary>
    /// Connected, with ApoIdent's report plots and the profile's archive made as the preferences
    /// make it.
    /// </summary>
    AppControl ConnectWithArchive(string spectrum)
    {
      // As ApoIdent's start does it.
      Obrinex.Common.Backend.Init(Obrinex.Common.Backend.BackendToolkitType.Avalonia, true);
      // Static setting read by the report drawing, set before connecting.
      Obrinex.ApoIdentCore.Reporting.ReportData.ReportInfo.DetailPlot = new Obrinex.ApoIdent.DetailsPlot(1, null);
      var control = Connect(spectrum);
      // Creates the archive folders of the current profile, which the report save and the archive
      // loader use.
      control.PharmacyManager.CreateArchive(control.ProfileManager.CurrentProfile);
      return control;
    }

    /// <summary>
    /// B- followed by six characters of a random file name, for example B-k3f9a2, so each test
    /// finds only its own report and printout.
    /// </summary>
    static string Batch() => "B-" + Path.GetRandomFileName().Substring(0, 6);

    static void FillIn(AppControl control, string batch, string comment, string additional_test)
    {
      control.SetOperatorName("Anna Muster");
      control.SetBatch(batch);
      control.SetExpiryDate("12/31/2027");
      if (comment != null)
        control.SetComment(comment);
      // Without additional test text the dialog is not opened at all.
      if (additional_test == null)
        return;

      // The result section's Additional Tests button and its dialog's OK, as the notifications
      // of ApoIdent's main window open it.
      var dialog = Assert.IsType<AdditionalTestViewModel>(Dialog(control, control.EditAdditionalTest));
      dialog.ProtocolText = additional_test;
      dialog.SaveAdditionalTestCommand.Execute(null);
      // Saving must close the dialog.
      Assert.False(dialog.IsDialogOpen);
    }

    /// <summary>
    /// Searches the test directory and all its subfolders; Single throws unless exactly one report
    /// PDF carries the batch.
    /// </summary>
    string Report(string batch) => Directory.GetFiles(dir, $"*{batch}*.pdf", SearchOption.AllDirectories).Single();

    string Cannabis()
    {
      // Bands of 20 nm: 0.75 high at 1700 nm (THC), 0.025 at 1410 nm (CBD).
      var spectrum = Path.Combine(dir, "cannabis.csv");
      // 451 wavelengths from 1000 to 1900 nm in steps of 2 nm.
      var x = Enumerable.Range(0, 451).Select(i => 1000.0 + 2 * i).ToArray();
      // The baseline rises by 0.0001 per nm, from 0.3 at 1000 nm to 0.39 at 1900 nm, under the two
      // bands.
      var y = x.Select(v => 0.3 + 0.0001 * (v - 1000) + 0.75 * Band(v, 1700) + 0.025 * Band(v, 1410));
      Obrinex.Spectroscopy.IO.CSV.Write(new Obrinex.Spectroscopy.Spectrum(new Obrinex.Spectroscopy.DataSet(x, y)), spectrum);
      return spectrum;
    }

    /// <summary>
    /// Labels go through Gtk to the cups-pdf queue, 50 x 30 mm.
    /// </summary>
    static void SelectLabelPrinter(AppControl control)
    {
      // The cups-pdf queue must be known to the label printer before it is chosen.
      Assert.Contains("PDF", LabelPrinter.PrinterNames);
      control.LabelPrinterSettings.PrinterName = "PDF";
      control.LabelPrinterSettings.PaperWidthMM = 50;
      control.LabelPrinterSettings.PaperHeightMM = 30;
    }

    /// <summary>
    /// A gtklp stand-in first on PATH: it prints the options as `gtklp -l` does when its dialog is
    /// closed with Print for the cups-pdf queue.
    /// </summary>
    void PrintToCupsPdf()
    {
      string bin = Directory.CreateDirectory(Path.Combine(dir, "bin")).FullName;
      // The script prints the fixed options that select A4 paper and the PDF queue, without
      // showing any dialog.
      File.WriteAllText(Path.Combine(bin, "gtklp"), "#!/bin/sh\nprintf ' -o PageSize=A4 -PPDF'\n");
      // Without the execute bit the script could not be started from PATH.
      File.SetUnixFileMode(Path.Combine(bin, "gtklp"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
      // Putting the folder first makes this gtklp win over any installed one; the change holds for
      // the rest of the process.
      Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
    }

    /// <summary>
    /// The printout cups-pdf wrote into ~/PDF, named after the job, once it is complete.
    /// </summary>
    static string Printout(string name)
    {
      string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
      string file = null;
      // The assignment inside the lambda keeps the first match, compared without regard to case,
      // once ~/PDF exists and holds it.
      WaitFor(() => (file = Directory.Exists(folder) ? Directory.GetFiles(folder, $"*{name}*.pdf", new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive }).FirstOrDefault() : null) != null);
      // An empty job list for the queue means the file is fully written.
      WaitFor(() => Run("lpstat", "-o", "PDF") == string.Empty);
      return file;
    }

    static string Run(string program, params string[] arguments)
    {
      var info = new ProcessStartInfo(program) { RedirectStandardOutput = true };
      // Each argument goes into ArgumentList on its own, so paths with spaces need no quoting.
      arguments.ToList().ForEach(info.ArgumentList.Add);
      using var process = Process.Start(info);
      // Reading all output before WaitForExit keeps a full output pipe from blocking the child;
      // callers judge the run by this output alone.
      string output = process.StandardOutput.ReadToEnd();
      process.WaitForExit();
      return output;
    }
  }
}
