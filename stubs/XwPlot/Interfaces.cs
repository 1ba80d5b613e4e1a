// Stand-in for XwPlot's IDrawable, IPlotSurface, XAxisPosition, YAxisPosition and AxesConstraint
// (XwPlot is not served): the contracts between the surface and what it draws.
using System.Collections;
using Xwt.Drawing;

namespace XwPlot
{
	public enum XAxisPosition
	{
		Top,
		Bottom,
	}

	public enum YAxisPosition
	{
		Left,
		Right,
	}

	/// <summary>
	/// Anything the surface draws inside its plot area against a pair of physical axes.
	/// </summary>
	public interface IDrawable
	{
		void Draw (Context ctx, PhysicalAxis xAxis, PhysicalAxis yAxis);
	}

	/// <summary>
	/// A drawable with data: it proposes axes covering its data and may show in the legend.
	/// </summary>
	public interface IPlot : IDrawable
	{
		string Label { get; }

		Axis SuggestXAxis ();

		Axis SuggestYAxis ();

		void DrawInLegend (Context ctx, Xwt.Rectangle area);
	}

	public interface IPlotSurface
	{
	}

	/// <summary>
	/// A rule the surface applies to its axes before each layout.
	/// </summary>
	public abstract class AxesConstraint
	{
		public abstract void ApplyConstraint (PlotSurface2D surface);
	}

	/// <summary>
	/// Where the last Draw put the legend and what it lists; the caller draws it with
	/// Legend.Draw so it can stand above its own overlays.
	/// </summary>
	public class LegendInfo
	{
		public Xwt.Point Position { get; internal set; }
		public ArrayList Drawables { get; internal set; }
		public double Scale { get; internal set; }
	}
}
