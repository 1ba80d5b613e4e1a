using System;
using System.Collections.Generic;
using Obrinex.Spectroscopy;

namespace Obrinex.PlotEngine
{
	/// <summary>
	/// A spectrum plot as its users see it: data sets, axes and labels to set, off-screen bitmaps,
	/// and the pixel/world mapping that overlays and annotations draw with (check_crop clamps to
	/// the plot area).
	/// </summary>
	public interface IPlotEngine : IDisposable
	{
		string YLabel { get; set; }

		double YMin { get; set; }
		double YMax { get; set; }

		bool UseSecondAxes { get; set; }

		Dictionary<string, DataSet> DataSets { get; }

		int PlotTypeId { get; }

		Gtk.Widget GtkWidget { get; }

		double PhysicalXMin { get; }
		double PhysicalXMax { get; }
		double PhysicalYMin { get; }
		double PhysicalYMax { get; }

		void AddDataSet (DataSet ds);

		void FitView ();

		void ProcessChanges ();

		Common.Bitmap GetBitmap (int width, int height);

		int GetPhysicalXCoord (double x, bool check_crop);
		int GetPhysicalYCoord (double y, bool check_crop);

		double GetWorldXCoord (int x, bool check_crop);
		double GetWorldYCoord (int y, bool check_crop);
	}
}
