/*
 * Dialog that tells the user the selected substance shares a classification with substances it
 * cannot be told apart from. It lists those substances and can produce a PDF of the list. The
 * constructor reads the selected substance and classification from the control's
 * SubstancesCatalog, localises two message texts and caches name_pairs, which maps display names
 * to Latin names. CreatePdf reuses name_pairs and both texts on a background thread. It writes a
 * temporary PDF, opens it externally, waits until the file can be opened exclusively, and then
 * deletes it.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdentCore;
using Obrinex.Pdf.MergedSubstances;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels;

public partial class SubstanceClassificationInfoViewModel : DialogViewModel
{
    [ObservableProperty]
    private string dialogText;

    [ObservableProperty]
    private string dialogSubText;

    [ObservableProperty]
    private ObservableCollection<SubstanceDetails> substanceOfClassification;

    private string PdfFilePath { get; set; }

    private Dictionary<string, string> name_pairs;

    public SubstanceClassificationInfoViewModel(AppControl control) : base(control)
    {
        this.control = control;

        // The English text goes through Unix.Catalog.GetString before formatting, so every
        // translation must keep the {0} placeholder.
        const string format1 = "The selected substance '{0}' is not conclusively distinguishable" +
            " by near-infrared spectroscopy (Apo-Ident) from following substances:";

        const string format2 = "Apo-Ident combines these substances in the classification '{0}'. In order" +
            " to get a conclusive test result, additional tests are necessary to distinguish" +
            " within this classification.";

        DialogText = string.Format(Unix.Catalog.GetString(format1), this.control.SubstanceManager.SubstancesCatalog.SelectedSubstanceName);
        DialogSubText = string.Format(Unix.Catalog.GetString(format2), this.control.SubstanceManager.SubstancesCatalog.Classification.Name);

        // Keys are display names and values are Latin names. Being dictionary keys, the display
        // names are unique.
        name_pairs = control.SubstanceManager.SubstancesCatalog.Classification.GetSubstanceNames(control.SubstanceManager.SubstancesCatalog.Substance);

        var substances = name_pairs.Select(kvp => new SubstanceDetails()
        {
            Name = kvp.Key,
            LatinName = kvp.Value
        });

        // Sorted by display name so the list does not depend on the dictionary's order.
        SubstanceOfClassification = new ObservableCollection<SubstanceDetails>(substances.OrderBy(x => x.Name));
    }

    [RelayCommand]
    private async Task CreatePdf()
    {
        // Task.Run keeps the file polling and the Thread.Sleep calls off the caller's thread.
        // ShowErrorMessage is therefore also invoked from this background thread.
        await Task.Run(async () =>
        {
            try
            {
                var entries = new MergedList();

                foreach (var key in name_pairs.Keys)
                {
                    var entry = new SummarizedEntry();
                    entry.DefaultNames.Add(key);
                    entry.LatinNames.Add(name_pairs[key]);

                    entries.Entries.Add(entry);
                }

                entries.Sort();

                entries.ClassName = control.SubstanceManager.SubstancesCatalog.ModelClass.Name;
                // The version line shows the module version reported for the Identification
                // analysis server.
                entries.Version = string.Format(Unix.Catalog.GetString("IdentModule: {0}"), control.SubstanceManager.GetServerInfo(AnalysisModule.AnalysisType.Identification).Version.ModuleVersion);
                entries.Text1 = this.DialogText;
                entries.Text2 = this.DialogSubText;

                PdfFilePath = MergedCreator.TempPdfFilePath;
                MergedCreator.Create(entries, PdfFilePath);

                // The launched process exiting is not taken as proof that the file is released.
                // After a fixed 5000 ms pause, the loop below tries an exclusive open before
                // deleting.
                var proc = Unix.Process.OpenUri(PdfFilePath);
                proc.WaitForExit();
                System.Threading.Thread.Sleep(5000);

                bool cont = true;

                while (cont)
                {
                    try
                    {
                        // FileShare.None makes the open fail with IOException while another handle
                        // conflicts. The loop then retries every 500 ms, with no attempt limit.
                        using (var fs = File.Open(PdfFilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        {
                            cont = false;
                        }
                    }
                    catch (IOException)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                }

                try
                {
                    // A failed delete is ignored and leaves the temporary file in place.
                    File.Delete(PdfFilePath);
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including from PDF creation or opening, is shown with the
                // localised message and the exception text.
                const string text = "Cannot open substance classification overview: {0}";
                var stxt = string.Format(Unix.Catalog.GetString(text), ex.Message);

                ShowErrorMessage(stxt, ex);
            }
        });
    }
}
