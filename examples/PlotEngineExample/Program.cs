using System;
using System.Linq;
using Obrinex.Common;
using Obrinex.PlotEngine;
using Obrinex.PlotEngine.Overlay;
using Obrinex.Spectroscopy;

namespace PlotEngineExample
{
	/// <summary>
	/// Shows a PlotEngine in a Gtk window with two spectra and a selection, and saves
	/// GetBitmap(800, 500) to the PNG named first on the command line. Left drag selects and zooms
	/// to the selection, right click sets a cross-hair, double click fits the view.
	/// Usage: PlotEngineExample [plot.png] [--quit]
	/// </summary>
	static class Program
	{
		static DataSet Spectrum (string label, double centre, double height)
		{
			var x = Enumerable.Range (0, 451).Select (i => 1000.0 + 2 * i).ToArray ();
			var y = x.Select (v => 0.1 + height * Math.Exp (-Math.Pow ((v - centre) / 40, 2)) + 0.0002 * (v - 1000)).ToArray ();
			return new DataSet (x, y) { Label = label, Id = label };
		}

		static void Main (string[] args)
		{
			string png = args.FirstOrDefault (a => !a.StartsWith ("--"));
			bool quit = args.Contains ("--quit");

			Backend.Init (Backend.BackendToolkitType.GTK, true);

			var plot = new PlotEngine {
				Title = "Two spectra",
				XLabel = "Wavelength / nm",
				YLabel = "Absorbance",
			};
			var sample = Spectrum ("Sample", 1450, 0.8);
			sample.Color = Color.BLUE;
			var reference = Spectrum ("Reference", 1500, 0.6);
			reference.Color = Color.RED;
			plot.AddDataSet (sample);
			plot.AddDataSet (reference);
			plot.FitView ();

			var window = new Gtk.Window ("PlotEngine example");
			window.SetDefaultSize (800, 500);
			window.DeleteEvent += (o, e) => Gtk.Application.Quit ();
			window.Add (plot.GtkWidget);

			int x0 = 0;
			plot.GtkWidget.ButtonPressEvent += (o, e) => {
				int x = (int) e.Event.X, y = (int) e.Event.Y;
				if (e.Event.Type == Gdk.EventType.TwoButtonPress) {
					plot.Selection = null;
					plot.FitView ();
				} else if (e.Event.Button == 3) {
					lock (plot.Markers)
						plot.Markers.Add (new CrossHair (plot, x, y));
					plot.Refresh (true);
				} else if (e.Event.Button == 1) {
					x0 = x;
					plot.SetSelection (x, 0, 0, int.MaxValue);
				}
			};
			plot.GtkWidget.MotionNotifyEvent += (o, e) => {
				if ((e.Event.State & Gdk.ModifierType.Button1Mask) != 0 && plot.Selection != null)
					plot.Selection.SetSize ((int) e.Event.X - x0, int.MaxValue);
			};
			plot.GtkWidget.ButtonReleaseEvent += (o, e) => {
				var selection = plot.Selection;
				if (e.Event.Button != 1 || selection == null || selection.Width < 3)
					return;
				double a = plot.GetWorldXCoord (selection.X), b = plot.GetWorldXCoord (selection.X + selection.Width);
				plot.Selection = null;
				plot.XMin = Math.Min (a, b);
				plot.XMax = Math.Max (a, b);
			};

			bool first = true;
			plot.Refreshed += (o, e) => {
				if (!first)
					return;
				first = false;
				// The selection marks 1400..1550 nm, once the axes have been laid out; a static one is
				// also drawn into bitmaps.
				int left = plot.GetPhysicalXCoord (1400), right = plot.GetPhysicalXCoord (1550);
				plot.SetSelection (left, 0, right - left, int.MaxValue);
				plot.Selection.IsStatic = true;
				if (png != null) {
					using (var bitmap = plot.GetBitmap (800, 500))
						bitmap.Save (png, ImageFileType.PNG);
					Console.WriteLine ("Saved " + png);
				}
				if (quit)
					GLib.Timeout.Add (1500, () => { Gtk.Application.Quit (); return false; });
			};

			window.ShowAll ();
			Gtk.Application.Run ();
			plot.Dispose ();
		}
	}
}
