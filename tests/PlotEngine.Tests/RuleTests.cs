using System;
using System.Collections.Generic;
using System.Linq;
using Obrinex.Common;
using Obrinex.PlotEngine;
using Obrinex.Spectroscopy;

namespace PlotEngine.Tests
{
	public class RuleTests
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so GUI setup runs before every one.
		/// </summary>
		public RuleTests () => Gui.Init ();

		static Obrinex.PlotEngine.PlotEngine Plot (params DataSet[] data_sets)
		{
			var plot = new Obrinex.PlotEngine.PlotEngine (PlotEngineType.CPP);
			foreach (var ds in data_sets)
				plot.AddDataSet (ds);
			// ProcessChanges applies the fitted view before the tests read it.
			plot.FitView ();
			plot.ProcessChanges ();
			return plot;
		}

		[Fact]
		public void TicksStepByOneTwoOrFiveTimesAPowerOfTenAndKeepTheirSpacing ()
		{
			// From 0 to 1 over 500 px wide: a step of 0.1 gives 11 large ticks, and 4 small ones
			// in each of the 10 intervals give 40.
			new XwPlot.LinearAxis (0, 1).GetTicks (500, true, out var large, out var small, out string format);
			// Rounded because repeated steps of 0.1 gather floating-point error.
			Assert.Equal (Enumerable.Range (0, 11).Select (i => i / 10.0), large.Select (t => Math.Round (t, 9)));
			Assert.Equal ("0.0", format);
			Assert.Equal (40, small.Count);

			// 300 px upright leave room for 8 ticks; 900/8 rounds up to a step of 200.
			new XwPlot.LinearAxis (1000, 1900).GetTicks (300, false, out large, out small, out format);
			Assert.Equal (new double[] { 1000, 1200, 1400, 1600, 1800 }, large);
			Assert.Equal ("0", format);
			// Small ticks step by 50 and skip the positions of large ticks.
			Assert.Equal (new double[] { 1050, 1100, 1150 }, small.Take (3));
			Assert.DoesNotContain (1200.0, small);
		}

		[Fact]
		public void WorldAndPixelCoordinatesMapBothWaysClipAndFollowReversal ()
		{
			using var plot = Plot (Gui.Spectrum ("s", v => v / 1000, Color.BLUE));
			// Drawing once sets the pixel extent that the conversions below use.
			plot.GetBitmap (600, 400).Dispose ();

			Assert.Equal ((int) plot.PhysicalXMin, plot.GetPhysicalXCoord (plot.XMin));
			Assert.Equal ((int) plot.PhysicalXMax, plot.GetPhysicalXCoord (plot.XMax));
			Assert.Equal ((int) plot.PhysicalYMax, plot.GetPhysicalYCoord (plot.YMax));
			Assert.Equal ((int) plot.PhysicalYMin, plot.GetPhysicalYCoord (plot.YMin));
			// Pixels are whole numbers, so the way back lands within one pixel's width (about 2 nm).
			Assert.Equal (1450, plot.GetWorldXCoord (plot.GetPhysicalXCoord (1450)), 2.0);

			// Conversions clip to the plot area by default; false returns the unclipped value.
			Assert.Equal ((int) plot.PhysicalXMax, plot.GetPhysicalXCoord (2500));
			Assert.True (plot.GetPhysicalXCoord (2500, false) > plot.PhysicalXMax + 100);
			Assert.Equal (plot.XMax, plot.GetWorldXCoord ((int) plot.PhysicalXMax + 50), 6);
			Assert.True (plot.GetWorldXCoord ((int) plot.PhysicalXMax + 50, false) > plot.XMax);

			plot.ReverseXAxes = true;
			plot.ProcessChanges ();
			// Reversal takes effect only after ProcessChanges and a new drawing.
			plot.GetBitmap (600, 400).Dispose ();
			Assert.Equal ((int) plot.PhysicalXMax, plot.GetPhysicalXCoord (plot.XMin));
			Assert.Equal ((int) plot.PhysicalXMin, plot.GetPhysicalXCoord (plot.XMax));
		}

		[Fact]
		public void FitViewCoversVisibleSetsAcrossGapsAndTheLineBreaksAtTheGap ()
		{
			// x runs 1000 to 2000 in steps of 100. The gap after index 4 lies between 1400 and
			// 1500, where y jumps from 1 to 3.
			var x = Enumerable.Range (0, 11).Select (i => 1000.0 + 100 * i).ToArray ();
			var gapped = new DataSet (x, x.Select (v => v < 1450 ? 1.0 : 3.0)) { Id = "g", Color = Color.BLUE, Gaps = new List<int> { 4 } };
			// Hidden, so its x range of 10000 to 20000 must not widen the fit.
			var hidden = new DataSet (x.Select (v => v * 10), x) { Id = "h", IsVisible = false };

			using var plot = Plot (gapped, hidden);
			Assert.Equal (1000, plot.XMin);
			Assert.Equal (2000, plot.XMax);
			// YExtendFactor 0.02 pads 1..3 by 0.04 on each side.
			Assert.Equal (0.96, plot.YMin, 9);
			Assert.Equal (3.04, plot.YMax, 9);

			var pixbuf = plot.GetBitmap (600, 400).ToPixbuf ();
			Assert.True (Gui.HasColourNear (pixbuf, plot.GetPhysicalXCoord (1250), plot.GetPhysicalYCoord (1.0), 2));
			Assert.True (Gui.HasColourNear (pixbuf, plot.GetPhysicalXCoord (1750), plot.GetPhysicalYCoord (3.0), 2));
			// No segment from point 4 (1400, 1) to point 5 (1500, 3).
			Assert.False (Gui.HasColourNear (pixbuf, plot.GetPhysicalXCoord (1450), plot.GetPhysicalYCoord (2.0), 2, 6));
		}

		[Fact]
		public void FitViewPutsTheYRangeOnTheSecondAxisWidensFlatDataAndKeepsTheViewWhenNothingIsVisible ()
		{
			var flat = Gui.Spectrum ("flat", v => 5.0, Color.BLUE);
			using var plot = Plot (flat);
			// Flat data at 5 is widened to 4.9995 to 5.0005 instead of a zero-height range.
			Assert.Equal (4.9995, plot.YMin, 9);
			Assert.Equal (5.0005, plot.YMax, 9);

			plot.UseSecondAxes = true;
			plot.AddDataSet (Gui.Spectrum ("d", v => v / 1000, Color.RED));
			plot.FitView ();
			plot.UseSecondAxes = false;
			// The first y axis kept the flat set's range; the fit over both went to the second.
			Assert.Equal (4.9995, plot.YMin, 9);
			plot.UseSecondAxes = true;
			// Over both sets y spans 1 to 5; 2% of the span 4 pads each side by 0.08.
			Assert.Equal (1.0 - 0.02 * 4.0, plot.YMin, 9);
			Assert.Equal (5.0 + 0.02 * 4.0, plot.YMax, 9);

			foreach (var ds in plot.DataSets.Values)
				ds.IsVisible = false;
			// With nothing visible FitView leaves this set value alone.
			plot.XMin = 1100;
			plot.FitView ();
			Assert.Equal (1100, plot.XMin);
		}

		[Fact]
		public void ColoursConvertToXwtAndPackedAgbrAndEmptyBecomesBlue ()
		{
			var colour = Color.FromRgba (0.2, 0.4, 0.6, 0.8);
			var xwt = colour.ToXwtColor ();
			Assert.Equal ((0.2, 0.4, 0.6, 0.8), (xwt.Red, xwt.Green, xwt.Blue, xwt.Alpha));
			// Packed from the high byte: alpha 0.8 = 0xCC, blue 0.6 = 0x99, green 0.4 = 0x66, red
			// 0.2 = 0x33.
			Assert.Equal (0xCC669933u, colour.ToAgbr ());
			Assert.Equal ((int) Color.DARK_ORANGE.ToAgbr (), Obrinex.PlotEngine.PlotEngine.ToAgbr (Color.DARK_ORANGE.ToXwtColor ()));
			Assert.Equal (Color.DEEP_PINK, Color.FromAgbr (Color.DEEP_PINK.ToAgbr ()));

			var grey = Color.FromRgba (1, 0, 0, 0.5).ToGrayscale ().ToXwtColor ();
			// Pure red gives grey 0.299 in every channel; alpha stays 0.5.
			Assert.Equal ((0.299, 0.299, 0.299, 0.5), (grey.Red, grey.Green, grey.Blue, grey.Alpha));

			Assert.NotEqual (Color.EMPTY, Color.TRANSPARENT);
			var unset = Gui.Spectrum ("unset", v => 1, Color.EMPTY);
			var transparent = Gui.Spectrum ("transparent", v => 2, Color.TRANSPARENT);
			using var plot = Plot (unset, transparent);
			// An EMPTY colour becomes opaque blue when the set is added; TRANSPARENT is kept.
			Assert.Equal (Color.FromRgba (0, 0, 1, 1), unset.Color);
			Assert.Equal (Color.TRANSPARENT, transparent.Color);
		}

		[Fact]
		public void FontNamesBuiltFromStyleAndSizeParseBack ()
		{
			// The style's text sits between the family, which may hold spaces, and the size.
			var font = Font.FromName ("DejaVu Sans " + FontStyle.BOLD + " 12");
			Assert.Equal (("DejaVu Sans", 12.0, FontStyle.BOLD), (font.Family, font.Size, font.Style));
			Assert.Equal (FontStyle.ITALIC, Font.FromName ("arial " + FontStyle.ITALIC + " 9").Style);
		}
	}
}
