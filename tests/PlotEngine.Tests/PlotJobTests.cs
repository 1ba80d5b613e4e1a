using System;
using System.IO;
using Obrinex.Common;
using Obrinex.PlotEngine;
using Obrinex.PlotEngine.Overlay;
using Obrinex.Spectroscopy;

namespace PlotEngine.Tests
{
	public class PlotJobTests
	{
		public PlotJobTests () => Gui.Init ();

		/// <summary>
		/// The report path (as DetailsPlot builds it): a spectrum on the first axes, a difference
		/// on the second y axis, title and labels, FitView, then an off-screen bitmap.
		/// </summary>
		[Fact]
		public void OffScreenPlotDrawsAxesLabelsAndBothCurvesWhereTheirValuesSay ()
		{
			var spectrum = Gui.Spectrum ("0_spectrum", v => 0.2 + 0.6 * Math.Exp (-Math.Pow ((v - 1400) / 50, 2)), Color.BLUE);
			var difference = Gui.Spectrum ("2_difference", v => 0.01 * Math.Sin ((v - 1000) / 900 * 2 * Math.PI), Color.RED);

			using var plot = new Obrinex.PlotEngine.PlotEngine (PlotEngineType.CPP) {
				Title = "Comparison", XLabel = "Wavelength / nm", YLabel = "Absorbance"
			};
			plot.AddDataSet (spectrum);
			plot.FitView ();
			plot.ProcessChanges ();
			plot.UseSecondAxes = true;
			plot.AddDataSet (difference);
			plot.YMin = -0.05;
			plot.YMax = 0.05;
			plot.ProcessChanges ();
			plot.YLabel = "Difference*";
			plot.ProcessChanges ();

			using var bitmap = plot.GetBitmap (800, 500);
			bitmap.Save (Path.Combine (Path.GetTempPath (), "plotengine-offscreen.png"), ImageFileType.PNG);
			var pixbuf = bitmap.ToPixbuf ();
			Assert.Equal (800, pixbuf.Width);

			int left = (int) plot.PhysicalXMin, right = (int) plot.PhysicalXMax;
			int top = (int) plot.PhysicalYMax, bottom = (int) plot.PhysicalYMin;
			Assert.True (left > 30 && right < 770 && top > 20 && bottom < 470, $"plot area {left},{top}..{right},{bottom}");

			// The peak (1400 nm, 0.8) on the first axes, in blue.
			Assert.True (Gui.HasColourNear (pixbuf, plot.GetPhysicalXCoord (1400), plot.GetPhysicalYCoord (0.8), 2));
			// The difference's maximum (1225 nm, 0.01) on the second y axis (-0.05..0.05), in red.
			int y2 = (int) (bottom - (0.01 + 0.05) / 0.1 * (bottom - top));
			Assert.True (Gui.HasColourNear (pixbuf, plot.GetPhysicalXCoord (1225), y2, 0));
			Assert.False (Gui.HasColourNear (pixbuf, plot.GetPhysicalXCoord (1225), plot.GetPhysicalYCoord (0.01), 0));

			// Axis lines: left and right (second y axis) along the whole height, bottom along the width.
			Assert.Equal (bottom - top - 1, Gui.CountDark (pixbuf, left, top + 1, left + 1, bottom));
			Assert.Equal (bottom - top - 1, Gui.CountDark (pixbuf, right, top + 1, right + 1, bottom));
			Assert.True (Gui.CountDark (pixbuf, left + 1, bottom, right, bottom + 1) > (right - left) * 0.95);

			// Title above the plot, x label below the tick texts, y labels outside both y axes.
			Assert.True (Gui.CountDark (pixbuf, 300, 0, 500, top - 8) > 50);
			Assert.True (Gui.CountDark (pixbuf, 300, bottom + 28, 500, 500) > 50);
			Assert.True (Gui.CountDark (pixbuf, 0, top, left - 32, bottom) > 50);
			Assert.True (Gui.CountDark (pixbuf, right + 40, top, 800, bottom) > 30);
		}

		/// <summary>
		/// The widget in a window: its worker draws the plot, and selection, cross-hair and zoom
		/// show in what the widget paints.
		/// </summary>
		[Fact]
		public void OnScreenPlotShowsSelectionCrossHairAndZoom ()
		{
			using var plot = new Obrinex.PlotEngine.PlotEngine ();
			plot.AddDataSet (Gui.Spectrum ("s", v => 0.2 + 0.6 * (v - 1000) / 900, Color.RED));
			plot.FitView ();
			int refreshed = 0;
			plot.Refreshed += (o, e) => refreshed++;

			var window = new Gtk.Window ("plot");
			window.SetDefaultSize (600, 400);
			window.Add (plot.GtkWidget);
			window.ShowAll ();
			try {
				Gui.Pump (() => refreshed > 0 && plot.Width == 600 && plot.PhysicalXMax > 0);

				int x0 = plot.GetPhysicalXCoord (1200), x1 = plot.GetPhysicalXCoord (1400);
				plot.SetSelection (x0, 0, x1 - x0, int.MaxValue);
				Assert.Equal (x0, plot.Selection.X);
				int mx = plot.GetPhysicalXCoord (1700), my = plot.GetPhysicalYCoord (0.3);
				lock (plot.Markers)
					plot.Markers.Add (new CrossHair (plot, mx, my));
				plot.Refresh (true);

				var shown = Paint (plot);
				int y = plot.GetPhysicalYCoord (0.7);
				var inside = Gui.Pixel (shown, (x0 + x1) / 2 + 3, y);
				var outside = Gui.Pixel (shown, x1 + 13, y);
				Assert.True (inside[3] > 0 && inside[2] > inside[0] + 40, "selection is a blue band");
				Assert.False (outside[3] > 0 && outside[2] > outside[0] + 40, "nothing blue beside it");
				Assert.True (Gui.IsDark (Gui.Pixel (shown, mx, my + 20)), "vertical cross-hair line");
				Assert.True (Gui.IsDark (Gui.Pixel (shown, mx - 30, my)), "horizontal cross-hair line");

				// Zoom: the worker applies the new x range and the axes map it onto the plot width.
				int before = refreshed;
				plot.XMin = 1300;
				plot.XMax = 1500;
				Gui.Pump (() => refreshed > before);
				Assert.Equal (1300, plot.GetWorldXCoord ((int) Math.Ceiling (plot.PhysicalXMin)), 0.5);
				Assert.Equal (1500, plot.GetWorldXCoord ((int) plot.PhysicalXMax), 0.5);
			} finally {
				plot.StopAutoUpdate ();
				window.Destroy ();
			}
		}

		static Gdk.Pixbuf Paint (Obrinex.PlotEngine.PlotEngine plot)
		{
			string file = Path.Combine (Path.GetTempPath (), "plotengine-onscreen.png");
			using (var surface = new Cairo.ImageSurface (Cairo.Format.ARGB32, plot.Width, plot.Height)) {
				using (var cr = new Cairo.Context (surface))
					plot.GtkWidget.Draw (cr);
				surface.WriteToPng (file);
			}
			return new Gdk.Pixbuf (file);
		}
	}
}
