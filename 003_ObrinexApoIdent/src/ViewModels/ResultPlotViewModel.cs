/*
 * Builds the absorbance spectra result dialog. A DetailsPlot is prepared for this view, and its
 * plots are rendered to PNG in memory and loaded as Avalonia bitmaps. The back-projection plot and
 * its visibility flag are set only when that plot exists. Closing ends the result rating list
 * display on AppControl before confirming the dialog, and any exception is shown as an error
 * message instead of propagating.
 */
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdentCore;
using System;
using System.IO;

namespace Obrinex.ApoIdent.ViewModels
{
    public partial class ResultPlotViewModel : DialogViewModel
    {
        #region Observable Properties
        [ObservableProperty]
        private string title;

        [ObservableProperty]
        private Bitmap plot1;

        [ObservableProperty]
        private Bitmap plot2;

        [ObservableProperty]
        private string plot1Title;

        [ObservableProperty]
        private string plot2Title;

        /// <summary>
        /// Becomes true only after Plot2 has been loaded.
        /// </summary>
        [ObservableProperty]
        private bool isBackProjectionVisible;
        #endregion

        public ResultPlotViewModel(AppControl control) : base(control)
        {
            var details_plot = new DetailsPlot(1, control);

            Plot1Title = Unix.Catalog.GetString("Rawdata of the spectrum");
            Plot2Title = Unix.Catalog.GetString("Comparison of processed spectrum and database entry");
            Title = Unix.Catalog.GetString("Absorbance Spectra");

            // Prepares details_plot before either plot below is rendered from it.
            details_plot.InitForResultPlotViewModel();

            using (var stream1 = new MemoryStream())
            {
                details_plot.GetAbsorbancePlot(600, 600).Save(stream1, Common.ImageFileType.PNG);
                // Rewinds the stream after Save so the Bitmap decodes the PNG from its first byte.
                stream1.Position = 0;
                Plot1 = new Bitmap(stream1);
            }

            var plot2 = details_plot.GetBackProjectionPlot(600, 600);

            // Without a back-projection plot, Plot2 stays unset and IsBackProjectionVisible stays
            // false.
            if (plot2 == null)
            {
                return;
            }

            using (var stream2 = new MemoryStream())
            {
                plot2.Save(stream2, Common.ImageFileType.PNG);
                stream2.Position = 0;
                Plot2 = new Bitmap(stream2);
            }

            IsBackProjectionVisible = true;
        }


        [RelayCommand]
        private void CloseDialog()
        {
            try
            {
                // Runs before Confirm, so a failure here leaves the dialog unconfirmed and goes to
                // the catch below.
                control.EndShowResultRatingList();
                Confirm();
            }
            catch (Exception ex)
            {
                var message = string.Format(Unix.Catalog.GetString("Error while closing result plot dialog."), ex.Message);
                ShowErrorMessage(message, ex);
            }
        }
    }
}
