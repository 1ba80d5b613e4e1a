/*
 * Builds the table shown by the neighbor-classifier result dialog from the app's current
 * identification result. The constructor first fixes the column headers and then builds rows keyed
 * by those headers, so the view can look up each cell by column name. Only the first result unit
 * becomes a row, and only that row can show the rating or turn the color green. The commands close
 * the dialog or open the help PDF, and they report failures through the dialog's error message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Media;
using Obrinex.AnalysisModule.NeighborResults;
using Obrinex.ApoIdentCore;
using Obrinex.Common.I18n;
using Obrinex.Unix;

namespace Obrinex.ApoIdent.ViewModels
{
    public partial class RnnResultListViewModel : DialogViewModel
    {
        [ObservableProperty]
        private ObservableCollection<string> columns;
        [ObservableProperty]
        private Brush color;

        /// <summary>
        /// Each dictionary maps a header string from Columns to that row's cell text; the keys for
        /// the per-classifier cells are the classifier names added after Sample ID.
        /// </summary>
        [ObservableProperty]
        private List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();

        public RnnResultListViewModel(AppControl control)
            : base(control)
        {
            Columns = new ObservableCollection<string> { Catalog.GetString("Ranking"),
                                                         Catalog.GetString("Classification"),
                                                         Catalog.GetString("Sample ID") };

            if (this.control.ResultManager.IdentificationResult != null &&
                this.control.ResultManager.IdentificationResult.HasRnnResult &&
                this.control.ResultManager.IdentificationResult.RnnResult.Count > 0)
            {
                // Classifier columns are taken from the first result unit only, which is also the
                // only unit turned into a row.
                foreach (NeighborClassifierResultUnit colresult in this.control.ResultManager.IdentificationResult.RnnResult[0].SingleResults)
                {
                    Columns.Add(colresult.Name);
                }
            }

            Columns.Add(Catalog.GetString("Rating"));
            // Rating is a fraction scaled to percent with two decimals, e.g. 0.8734 becomes
            // "87.34%"; a missing result gives "0.00%".
            String result = ((control.ResultManager.IdentificationResult?.Rating ?? 0d) * 100d).ToString("f2") + "%";
            bool truepositive = control.ResultManager.IdentificationIsTruePositive;
            bool classificationMatch = control.ResultManager.IdentificationResult?.ClassificationMatch ?? false;

            if (control.ResultManager.IdentificationResult != null &&
                control.ResultManager.IdentificationResult.HasRnnResult)
            {
                for (int i = 0; i < control.ResultManager.IdentificationResult.RnnResult.Count; i++)
                {
                    // Red is reset on every pass, so the brush reflects the row built last; with
                    // the break below, that is always the first row.
                    this.Color = new SolidColorBrush(Avalonia.Media.Colors.Red);
                    // Rows other than the top hit, and a top hit without a classification match,
                    // show "0.00%" in the Rating column.
                    String resultValue = 0.ToString("f2") + "%";
                    // the top hit result is shown green and contains the result
                    if (i == 0)
                    {
                        if (truepositive)
                        {
                            this.Color = new SolidColorBrush(Avalonia.Media.Colors.Green);
                        }
                        if (classificationMatch)
                        {
                            resultValue = result;
                        }
                    }

                    var rnnResultUnit = control.ResultManager.IdentificationResult.RnnResult[i];
                    var   row = new Dictionary<string,string>();
                    row.Add(Columns[0], (i + 1).ToString());
                    row.Add(Columns[1], rnnResultUnit.EvaluationIMClassificationName.ToString());
                    row.Add(Columns[2], rnnResultUnit.ResponseId.ToString());
                    foreach (NeighborClassifierResultUnit neighborUnit in rnnResultUnit.SingleResults)
                    {
                        String cell = neighborUnit.ClassificationName + ": " +
                                     neighborUnit.ResultType.xGetI18nString();
                        // Dictionary.Add throws on a repeated key, so classifier names must be
                        // unique and must differ from the fixed header texts.
                        row.Add(neighborUnit.Name, cell);
                    }


                    // The last header is always Rating, since it is added after all classifier
                    // columns.
                    row.Add(Columns[columns.Count - 1], resultValue);
                    Rows.Add(row);
                    break; // take only first result list

                }
            }
        }

        [RelayCommand]
        private void CloseResult()
        {
            // Any exception from Confirm is caught and shown to the user rather than escaping the
            // command.
            try
            {
                Confirm();
            }
            catch (Exception e)
            {
                String errorString = String.Format(Catalog.GetString("Error while closing result list dialog. \n{0}"),
                                                                            e.Message);
                ShowErrorMessage(errorString, e);
            }
        }

        [RelayCommand] private void RnnHelp()
        {
            try
            {
                control.FileSystem.OpenPdf("result_list.pdf");
            }
            catch (Exception e)
            {
                String errorString = String.Format(Catalog.GetString("Cannot open URL: {0}"), e.Message);
                ShowErrorMessage(errorString, e);
                // The full exception, stack trace included, also goes to standard output alongside
                // the dialog message.
                Console.WriteLine("Error while showing help for result list (pca): {0}.", e);
            }
        }

        [RelayCommand]
        private void PnnPrint()
        {
        }
    }
}
