/*
 * A disposable plot source that takes a ReportInfo through Init and returns absorbance and
 * back-projection bitmaps of a given width and height.
 */
using System;

using Obrinex.Common;
using Obrinex.ApoIdentCore.Reporting.ReportData;

namespace Obrinex.ApoIdentCore.Legacy
{
    public interface IDetailPlot : IDisposable
    {
        void Init(ReportInfo report_info);
        Bitmap GetAbsorbancePlot(int width, int height);
        Bitmap GetBackProjectionPlot(int width, int height);
    }
}
