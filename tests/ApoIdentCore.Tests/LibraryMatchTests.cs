/*
 * Adds excipient library tests, in which Talc belongs to two model classes. Selecting it or
 * changing its class raises a model class dialog, which SelectInClass answers through a
 * NotificationManager as the user interface would. The tests cover a library match of Talc's own
 * spectrum with its result list and saved report, the spectrum of another library substance, and
 * an even mixture that stays unclear until extra result data are filled in. Dialog and Messages
 * subscribe to UpdateGuiNeeded to catch the dialog or messages that an action produces.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.NeighborResults;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels;
using Obrinex.ApoIdentCore;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.IO;

namespace ApoIdentCore.Tests
{
  /// <summary>
  /// Talc stands in two model classes of the stand-in; in its excipients library an
  /// identification is a library match, whose first hit's single classifiers decide.
  /// </summary>
  public sealed partial class AnalysisServerTests
  {
    static readonly string LIBRARY = Path.Combine(AppContext.BaseDirectory, "data", "ident", "excipients", "references");

    [Fact]
    public void TalcOfTwoModelClassesIsSelectedInTheClassPickedAndCanBeChanged()
    {
      var control = Connect(Path.Combine(LIBRARY, "EXC_001.csv"));
      var dialog = SelectInClass(control, "Talc", "Excipients library", () => control.SelectNewSubstance("Talc", false));
      // Both classes holding Talc are offered; the names are sorted so their order in Data doesn't
      // matter.
      Assert.Equal(new[] { "Excipients library", "Pharmaceutical substances" }, dialog.Data.Select(d => d.Item1.ModelClass.Name).Order());
      Assert.Equal("EXC_001", control.SubstanceManager.SubstancesCatalog.Substance.Id);

      // Changing the class opens the same dialog, and picking the other class switches the
      // selection to SUB_004.
      SelectInClass(control, "Talc", "Pharmaceutical substances", control.StartChangeModelClass);
      Assert.Equal("SUB_004", control.SubstanceManager.SubstancesCatalog.Substance.Id);
    }

    [Fact]
    public void LibraryMatchOfItsOwnSpectrumIsListedWithItsClassifiersAndReportedWithOnePlot()
    {
      var control = ConnectWithArchive(Path.Combine(LIBRARY, "EXC_001.csv"));
      SelectInClass(control, "Talc", "Excipients library", () => control.SelectNewSubstance("Talc", false));
      string batch = Batch();
      var result = Measure(control, "Talc");
      Assert.True(result.TruePositive);
      // The result type confirms that the identification went through the library match.
      Assert.Equal(AnalysisResultType.LibraryMatchIdentification, control.ResultManager.ResultType);

      var list = (RnnResultListViewModel)Dialog(control, control.ShowResultRatingList);
      Assert.Equal(new[] { "Ranking", "Classification", "Sample ID", "Microcrystalline cellulose", "Maize starch", "Rating" }, list.Columns);
      // A single row: rank 1, classification Talc, both single classifiers positive and a rating
      // of 100.00%.
      Assert.Equal(new[] { "1", "Talc", "EXC_001", "Talc: positive", "Talc: positive", "100.00%" }, list.Columns.Select(c => Assert.Single(list.Rows)[c]));

      FillIn(control, batch, null, null);
      control.SaveProtocol();
      string pdf = Report(batch);
      Assert.Contains("Talc", PdfText(pdf));
      // Exactly one line of the PDF image listing has "image" in its third column, so the report
      // holds one plot.
      Assert.Single(Run("pdfimages", "-list", pdf).Split('\n'), line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(2) == "image");
    }

    [Fact]
    public void AnotherLibrarySubstancesSpectrumIsNoMatchWithThatSubstanceFirst()
    {
      var control = Connect(Path.Combine(LIBRARY, "EXC_002.csv"));
      SelectInClass(control, "Talc", "Excipients library", () => control.SelectNewSubstance("Talc", false));
      // Collecting starts after the selection, so only messages from the measurement count.
      var messages = Messages(control);
      var result = Measure(control, "Talc");
      Assert.False(result.TruePositive);
      // Cellulose ranks first with all its classifiers positive, so Talc is not confirmed.
      Assert.Equal("Microcrystalline cellulose", result.RnnResult[0].EvaluationIMClassificationName);
      Assert.All(result.RnnResult[0].SingleResults, r => Assert.Equal(NeighborResultType.Positive, r.ResultType));
      Assert.Contains(messages, m => m.StartsWith("The identification failed."));
    }

    [Fact]
    public void SpectrumBetweenTheBoundsIsNotClearAndNeedsTheAdditionalTest()
    {
      // Half Talc, half microcrystalline cellulose.
      var talc = CSV.Read(Path.Combine(LIBRARY, "EXC_001.csv")).Absorbance;
      var cellulose = CSV.Read(Path.Combine(LIBRARY, "EXC_002.csv")).Absorbance;
      string mixture = Path.Combine(dir, "mixture.csv");
      // Averages the two curves point by point with Zip and takes Talc's x axis, which both files
      // must share.
      CSV.Write(new Spectrum(new DataSet(talc.X, talc.Y.Zip(cellulose.Y, (a, b) => (a + b) / 2))), mixture);
      var control = Connect(mixture);
      SelectInClass(control, "Talc", "Excipients library", () => control.SelectNewSubstance("Talc", false));
      var messages = Messages(control);
      var result = Measure(control, "Talc");
      Assert.False(result.TruePositive);
      // At least one classifier of the two substances comes out Neutral.
      Assert.Contains(result.RnnResult[0].SingleResults, r => r.Name is "Talc" or "Microcrystalline cellulose" && r.ResultType == NeighborResultType.Neutral);
      Assert.Contains(messages, m => m.Contains("could not identify clearly"));

      // The unclear result needs the additional test entry before the protocol data count as
      // complete.
      Assert.False(control.ProtocolManager.AreResultDataComplete);
      FillIn(control, Batch(), null, "Microscopy: platelets and fibres");
      Assert.True(control.ProtocolManager.AreResultDataComplete);
    }

    /// <summary>
    /// The model class dialog that the action brings up, as ApoIdent's notifications show it, with
    /// the row of the given class picked and confirmed.
    /// </summary>
    static ModelClassSelectionViewModel SelectInClass(AppControl control, string substance, string model_class, Action action)
    {
      var dialog = (ModelClassSelectionViewModel)Dialog(control, action);
      // Single fails the test unless exactly one row has the named class.
      dialog.SelectedData = dialog.Data.Single(d => d.Item1.ModelClass.Name == model_class);
      dialog.ConfirmSelectionCommand.Execute(null);
      // Waits until both the class and the substance name have reached the catalogue.
      WaitFor(() => control.SubstanceManager.SubstancesCatalog.ModelClass?.Name == model_class && control.SubstanceManager.SubstancesCatalog.SelectedSubstanceName == substance);
      return dialog;
    }

    static DialogViewModel Dialog(AppControl control, Action action)
    {
      // A fresh NotificationManager is subscribed before the action, so a dialog raised during it
      // is caught, and is unsubscribed once that dialog appears.
      var notifications = new NotificationManager(control);
      control.UpdateGuiNeeded += notifications.AddMessage;
      action();
      WaitFor(() => notifications.CurrentDialogViewModel != null);
      control.UpdateGuiNeeded -= notifications.AddMessage;
      return notifications.CurrentDialogViewModel;
    }

    static List<string> Messages(AppControl control)
    {
      var messages = new List<string>();
      // The handler stays subscribed for the control's lifetime. The lock guards the list against
      // the raising thread, and a null message is stored as empty so that string checks don't
      // throw.
      control.UpdateGuiNeeded += args => { lock (messages) messages.Add(args.DialogArgs.Message ?? string.Empty); };
      return messages;
    }
  }
}
