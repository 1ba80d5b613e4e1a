/*
 * Builds two plot engines for an identification result and renders them to bitmaps on request.
 * Plot1 shows the sample absorbance. Plot2 is built only when a sample back-projection exists; it
 * compares that back-projection with the matched reference's and can overlay their difference on
 * second axes. Init takes its data and switches from a ReportInfo and runs the build on the UI
 * thread, while InitForResultPlotViewModel reads them from the AppControl's measurement, result
 * and profile managers. One of the two must run before the Get methods or Dispose, which use Plot1
 * directly.
 */
using Obrinex.ApoIdentCore.Legacy;
using Obrinex.ApoIdentCore.Reporting.ReportData;
using Obrinex.Common;
using Obrinex.PlotEngine;
using Obrinex.Spectroscopy;
using Obrinex.Unix;
using System;

using Avalonia.Threading;

namespace Obrinex.ApoIdent;

public class DetailsPlot : IDetailPlot, IDisposable
{
    public IPlotEngine Plot1 { get; private set; }
    public IPlotEngine Plot2 { get; private set; }
    private DataSet MatchBackProjection { get; set; }
    /// <summary>
    /// Result of the DataSet subtraction BackProjection - MatchBackProjection; assigned only when a
    /// match back-projection is taken.
    /// </summary>
    private DataSet Difference { get; set; }
    private DataSet BackProjection { get; set; }
    private DataSet Original { get; set; }
    private ReportInfo ReportInfo { get; set; }
    private int MainThreadId { get; set; }
    private bool Wait { get; set; }

    private ApoIdentCore.AppControl _control;

    public DetailsPlot(int main_thread_id, ApoIdentCore.AppControl control)
    {
        _control = control;
        MainThreadId = main_thread_id;
    }

    /// <summary>
    /// Returns once the plots are built; an off-thread caller waits for the UI thread.
    /// </summary>
    public void Init(ReportInfo report_info)
    {
        ReportInfo = report_info;

        // Off the UI thread, the caller blocks on Wait() until the queued build has run, so the UI
        // thread must be free to process it at that moment.
        if (Dispatcher.UIThread.CheckAccess())
        {
            // Running on the UI thread
            Init(this, EventArgs.Empty);
        }
        else
        {
            // Running on a background thread
            Dispatcher.UIThread.InvokeAsync(() => { Init(this, EventArgs.Empty);}).Wait();
        }
    }

    private void Init(object sender, EventArgs e)
    {
        Original = ReportInfo.Spectrum.Absorbance;
        BackProjection = ReportInfo.BackProjection;

        // Difference needs both back-projections, so it is computed only for a match;
        // SetCommonPlot touches MatchBackProjection and Difference under the same conditions.
        if (BackProjection is not null && ReportInfo.IsMatch)
        {
            MatchBackProjection = ReportInfo.MatchBackProjection;
            Difference = BackProjection - MatchBackProjection;
        }

        SetCommonPlot();

        Wait = false;
    }

    public void InitForResultPlotViewModel()
    {
        // A result has a reference comparison when the identification result carries a sample
        // back-projection.
        var isReference = _control.ResultManager.IdentificationResult.SpectrumBackProjection is not null;

        Original = _control.MeasurementManager.ProcessedSpectrum.Absorbance;
        Original.Label = Catalog.GetString("Sample spectrum");
        Original.Color = Color.BLUE;

        if (isReference)
        {
            BackProjection = _control.ResultManager.IdentificationResult.SpectrumBackProjection;
            BackProjection.Label = Catalog.GetString("Back-projection of sample spectrum");
            BackProjection.Color = Color.BLUE;
            BackProjection.Id = "0_backprojection";

            MatchBackProjection = _control.ResultManager.IdentificationResult.MatchBackProjection;
            // Computed whenever a back-projection exists, but labelled and plotted only when the
            // identification is a true positive.
            Difference = BackProjection - MatchBackProjection;
        }
        else
        {
            BackProjection = null;
            MatchBackProjection = null;
            Difference = null;
            // Clearing Plot2 makes GetBackProjectionPlot return null and lets Dispose skip it.
            Plot2 = null;
        }

        InitPlotsForResultPlotViewModel();

        Wait = false;
    }

    private void InitPlotsForResultPlotViewModel()
    {
        Original.Label = Catalog.GetString("Sample spectrum");
        Original.Color = Color.BLUE;

        if (BackProjection is not null)
        {
            BackProjection.Label = Catalog.GetString("Back-projection of sample spectrum");
            BackProjection.Color = Color.BLUE;
            BackProjection.Id = "0_backprojection";

            if (_control.ResultManager.IdentificationIsTruePositive)
            {
                MatchBackProjection.Label = Catalog.GetString("Back-projection of reference spectrum");
                MatchBackProjection.Color = Color.RED;
                MatchBackProjection.Id = "1_match";
                Difference.Label = Catalog.GetString("Difference of back-projections*");
                Difference.Color = Color.GREEN;
                Difference.LineStyle = LineStyle.SOLID;
                Difference.Id = "2_difference";
            }
        }

        // A new Plot1 is created on each call, replacing any earlier one.
        Plot1 = new PlotEngine.PlotEngine(PlotEngineType.CPP)
        {
            Title =  Catalog.GetString("Rawdata of the spectrum"),
            XLabel = Catalog.GetString("Wavelength / nm"),
            YLabel = Catalog.GetString("Absorbance")
        };

        Plot1.AddDataSet(Original);
        Plot1.FitView();

        Plot1.ProcessChanges();

        if (BackProjection is not null)
        {
            Plot2 = new PlotEngine.PlotEngine(PlotEngineType.CPP)
            {
                Title =  Catalog.GetString("Comparison of processed spectrum and database entry"),
                XLabel = Catalog.GetString("Wavelength / nm"),
                YLabel = Catalog.GetString("f(Absorbance)")
            };

            Plot2.AddDataSet(BackProjection);

            if (_control.ResultManager.IdentificationIsTruePositive)
            {
                Plot2.AddDataSet(MatchBackProjection);
            }

            Plot2.FitView();
            Plot2.ProcessChanges();

            // The difference curve is added only when the current profile asks for it and the
            // identification is a true positive; it is drawn against the second axes.
            if (_control.ProfileManager.CurrentProfile.ShowDifference &&
                _control.ResultManager.IdentificationIsTruePositive)
            {
                Plot2.UseSecondAxes = true;
                Plot2.AddDataSet(Difference);

                double yMin = Difference.YMin();
                double yMax = Difference.YMax();

                // Widens the range by twice the difference's span on each side: with yMin -0.1 and
                // yMax 0.1 the span is 0.2 and the limits become -0.5 to 0.5, so the curve fills
                // the middle fifth.
                Plot2.YMin = yMin - 2 * (yMax - yMin);
                Plot2.YMax = yMax + 2 * (yMax - yMin);
                Plot2.ProcessChanges();
                Plot2.YLabel = Catalog.GetString("Difference*");
                Plot2.ProcessChanges();
            }
        }
    }

    /// <summary>
    /// Same build as InitPlotsForResultPlotViewModel, but the match and difference switches come
    /// from ReportInfo.IsMatch and ReportInfo.ShowDifferencePlot.
    /// </summary>
    private void SetCommonPlot()
    {
        Original.Label = Catalog.GetString("Sample spectrum");
        Original.Color = Color.BLUE;

        if (BackProjection is not null)
        {
            BackProjection.Label = Catalog.GetString("Back-projection of sample spectrum");
            BackProjection.Color = Color.BLUE;
            BackProjection.Id = "0_backprojection";

            if (ReportInfo.IsMatch)
            {
                MatchBackProjection.Label = Catalog.GetString("Back-projection of reference spectrum");
                MatchBackProjection.Color = Color.RED;
                MatchBackProjection.Id = "1_match";
                Difference.Label = Catalog.GetString("Difference of back-projections*");
                Difference.Color = Color.GREEN;
                Difference.LineStyle = LineStyle.SOLID;
                Difference.Id = "2_difference";
            }
        }

        Plot1 = new PlotEngine.PlotEngine(PlotEngineType.CPP)
        {
            Title =  Catalog.GetString("Rawdata of the spectrum"),
            XLabel = Catalog.GetString("Wavelength / nm"),
            YLabel = Catalog.GetString("Absorbance")
        };

        Plot1.AddDataSet(Original);
        Plot1.FitView();

        Plot1.ProcessChanges();

        if (BackProjection is not null)
        {
            Plot2 = new PlotEngine.PlotEngine(PlotEngineType.CPP)
            {
                Title =  Catalog.GetString("Comparison of processed spectrum and database entry"),
                XLabel = Catalog.GetString("Wavelength / nm"),
                YLabel = Catalog.GetString("f(Absorbance)")
            };

            Plot2.AddDataSet(BackProjection);

            if (ReportInfo.IsMatch)
            {
                Plot2.AddDataSet(MatchBackProjection);
            }

            Plot2.FitView();
            Plot2.ProcessChanges();

            if (ReportInfo.ShowDifferencePlot && ReportInfo.IsMatch)
            {
                Plot2.UseSecondAxes = true;
                Plot2.AddDataSet(Difference);

                double yMin = Difference.YMin();
                double yMax = Difference.YMax();

                Plot2.YMin = yMin - 2 * (yMax - yMin);
                Plot2.YMax = yMax + 2 * (yMax - yMin);
                Plot2.ProcessChanges();
                Plot2.YLabel = Catalog.GetString("Difference*");
                Plot2.ProcessChanges();
            }
        }
    }

    public void Dispose()
    {
        // Every init path creates Plot1, so Dispose expects one of them to have run; Plot2 may be
        // null.
        Plot1.Dispose();
        Plot2?.Dispose();
    }

    public Common.Bitmap GetAbsorbancePlot(int width, int height)
    {
        return Plot1.GetBitmap(width, height);
    }

    public Common.Bitmap GetBackProjectionPlot(int width, int height)
    {
        // No comparison plot exists without a back-projection, so callers must handle null here.
        if (Plot2 is null)
        {
            return null;
        }

        return Plot2.GetBitmap(width, height);
    }
}
