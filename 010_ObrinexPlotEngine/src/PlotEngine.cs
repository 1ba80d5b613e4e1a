/*
 * Shows data sets on an XwPlot PlotSurface2D GTK widget as lines, filled regions or markers, with
 * an optional background plot on the top and right axes, overlays (selections, crosshairs,
 * annotations), a legend, a small thumbnail and bitmap export. Public setters mostly record
 * changes under lock(this) in the data set dictionaries, the four model axes and volatile flags. A
 * processing pass then applies them in a fixed order: axis bounds and labels, data sets into
 * queued drawables, queued drawables onto the surface with z ordering, cache refreshes, then
 * change events. For the Normal type that pass runs on a worker thread every 20 ms; otherwise
 * ProcessChanges runs it on the caller's thread. Widget work and most events raised from the pass
 * are posted to the GTK main loop with Gtk.Application.Invoke.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

using XwPlot;
using Xwt.Drawing;
using Xwt.GtkBackend;

using Obrinex.Spectroscopy;
using Obrinex.PlotEngine.Overlay;
using Obrinex.PlotEngine.Overlay.Selection;
using Obrinex.PlotEngine.Overlay.Annotation;

using LineStyle = Obrinex.Common.LineStyle;
using Rectangle = Obrinex.Common.Rectangle;

namespace Obrinex.PlotEngine
{
	/// <summary>
	/// Some members also change plot_surface_2d directly on the calling thread rather than through
	/// the pass, among them Clear, SetBackgroundPlot, LegendVisible and Draw, so those are meant to
	/// be called where the widget may be touched.
	/// </summary>
	public sealed class PlotEngine : IPlotEngine, IDisposable
	{
		#region Nested Types

		/// <summary>
		/// Maps each data set Guid to the drawable built for it. The copy constructor lets
		/// __ProcessDataSets take a snapshot whose leftover entries after a pass are the drawables
		/// to remove.
		/// </summary>
		private class DrawableInfoList : Dictionary<System.Guid, DrawableInfo>
		{
			public
			DrawableInfoList()
			{
			}

			public
			DrawableInfoList(DrawableInfoList list) :
				base((IDictionary<System.Guid, DrawableInfo>) list)
			{
			}

			/// <summary>
			/// Orders drawables for painting: all background entries first, then foreground ones.
			/// Within each group entries are sorted by ascending ZOrder, and those whose ZOrder is
			/// Int32.MaxValue are moved after the rest and ordered by Id. Example: foreground {a:3,
			/// b:1, d:Max, c:Max} gives b, a, c, d.
			/// </summary>
			public
			List<Guid> GetSortedGuids()
			{
				var background_z_orders = new List<KeyValuePair<string, Int32>>();
				var z_orders            = new List<KeyValuePair<string, Int32>>();

				// Id-to-Guid lookups per group; Add throws ArgumentException if two entries of one
				// group share an Id, so ids must be unique within the background group and within
				// the foreground group.
				var background_guids = new Dictionary<string, System.Guid>();
				var guids            = new Dictionary<string, System.Guid>();

				foreach (var info in Values)
				{
					if (info.IsBackground)
					{
						background_z_orders.Add(new KeyValuePair<string, Int32>(info.Id, info.ZOrder));
						background_guids   .Add(info.Id, info.Guid);
					}
					else
					{
						z_orders.Add(new KeyValuePair<string, Int32>(info.Id, info.ZOrder));
						guids   .Add(info.Id, info.Guid);
					}
				}

				// List.Sort is not stable, so entries with equal ZOrder may come out in either
				// relative order.
				background_z_orders.Sort((KeyValuePair<string, Int32> lhs, KeyValuePair<string, Int32> rhs) => { return lhs.Value.CompareTo(rhs.Value); });
				z_orders           .Sort((KeyValuePair<string, Int32> lhs, KeyValuePair<string, Int32> rhs) => { return lhs.Value.CompareTo(rhs.Value); });

				var background_ids = new List<String>();
				var ds_ids         = new List<String>();

				var result_guids = new List<Guid>();

				foreach (var pair in background_z_orders)
				{
					// Int32.MaxValue means no explicit position: such ids are collected and
					// appended after the ordered ones in the default string sort order.
					if (pair.Value != Int32.MaxValue)
						result_guids.Add(background_guids[pair.Key]);
					else
						background_ids.Add(pair.Key);
				}

				background_ids.Sort();

				foreach (var id in background_ids)
					result_guids.Add(background_guids[id]);


				foreach (var pair in z_orders)
				{
					if (pair.Value != Int32.MaxValue)
						result_guids.Add(guids[pair.Key]);
					else
						ds_ids.Add(pair.Key);
				}

				ds_ids.Sort();

				foreach (var id in ds_ids)
					result_guids.Add(guids[id]);

				return result_guids;
			}
		}

		/// <summary>
		/// Holds the data set fields needed for ordering and replacement. Guid, Id and IsBackground
		/// are fixed at creation, while ZOrder stays writable so __ProcessDataSets can update it
		/// without rebuilding the drawable.
		/// </summary>
		private class DrawableInfo
		{
			public
			DrawableInfo(IDrawable drawable, DataSet ds)
			{
				Drawable     = drawable;
				Guid         = ds.Guid;
				Id           = ds.Id;
				ZOrder       = ds.ZOrder;
				IsBackground = ds.IsBackground;
			}

			public IDrawable Drawable { get; }
			public Guid      Guid     { get; }
			public String    Id       { get; }
			public Int32     ZOrder   { get; set; }
			public Boolean   IsBackground { get; }
		}

		/// <summary>
		/// Cached legend swatch for one spectrum together with the color, width and style it was
		/// drawn with, so GetLineStylePixbuf can tell when it is stale.
		/// </summary>
		private struct LineStylePixbufCacheEntry
		{
			public Gdk.Pixbuf  pixbuf;
			public Common.Color color;
			public Single      line_width;
			public LineStyle   line_style;
		}

		#endregion
		#region Member variables

		/// <summary>
		/// Separate off-screen surface used only to render the thumbnail, so building the thumbnail
		/// never changes the main surface's axes or drawables.
		/// </summary>
		private readonly PlotSurface2D                 __thumbnail_plotsurface;

		/// <summary>
		/// Thumbnail image and its Gdk copy; both are replaced together by __ResetThumbnail,
		/// __ErrorThumbnail or __CreateThumbnail, and read through Thumbnail under lock(this).
		/// </summary>
		private          Xwt.Drawing.BitmapImage       __thumbnail_bitmap;
		private          Gdk.Pixbuf                    __thumbnail_pixbuf;

		private const    int                           thumbnail_width  = 60;
		private const    int                           thumbnail_height = 40;

		/// <summary>
		/// Everything placed on the surface, or queued to be placed, keyed by data set Guid;
		/// guarded by lock(this).
		/// </summary>
		private readonly DrawableInfoList              __drawables;

		/// <summary>
		/// Synchronized queues that hand drawables from __ProcessDataSets to __ProcessDrawables:
		/// removals, foreground additions and background additions.
		/// </summary>
		private readonly Queue                         __removed_drawables;
		private readonly Queue                         __added_drawables;
		private readonly Queue                         __added_bg_drawables;

		/// <summary>
		/// Foreground data sets keyed by Id; the DataSets setter can swap in a different dictionary
		/// instance.
		/// </summary>
		private          Dictionary<string, DataSet>   __data_sets;
		/// <summary>
		/// Background copies made by SetBackgroundPlot, keyed by the source plot's keys. While this
		/// is empty, __ProcessDrawables takes the top and right axes off the surface.
		/// </summary>
		private readonly Dictionary<string, DataSet>   __background_data_sets;

		/// <summary>
		/// __thread_running tells the worker loop to keep going; __thread_exited is true whenever
		/// no loop is running, and Dispose polls it.
		/// </summary>
		private volatile bool                          __thread_running;
		private volatile bool                          __thread_exited = true;
		/// <summary>
		/// Worker thread; once it has been created, ProcessChanges no longer runs passes itself.
		/// </summary>
		private          Thread                        do_process_changes;

		/// <summary>
		/// Axis bounds that differ by no more than TOLERANCE count as unchanged, so tiny
		/// differences cause no refresh. MIN_X_RANGE is the narrowest extended x range before
		/// ExtendedGlobalXMin/Max widen it.
		/// </summary>
		private const    Double                        TOLERANCE     = 1e-10;
		private const    Double                        MIN_X_RANGE   = 1e-3;

		private          PlotSurface2D                 plot_surface_2d;

		private          XwPlot.Grid                   grid;
		private          Legend                        legend;

		/// <summary>
		/// Model axes: setters edit these under lock(this), and the surface is only ever given new
		/// LinearAxis instances built from them, so edits reach the screen through
		/// __ProcessAxesChanges. xaxis1/yaxis1 are the bottom/left pair, xaxis2/yaxis2 the
		/// top/right pair.
		/// </summary>
		private          LinearAxis                    xaxis1;
		private          LinearAxis                    yaxis1;
		private readonly LinearAxis                    xaxis2;
		private readonly LinearAxis                    yaxis2;

		private volatile bool                          is_dragging;
		private volatile bool                          disable_selections;

		/// <summary>
		/// created becomes true once PlotCreated has been raised. use_second_axes puts newly added
		/// foreground drawables on the right y axis, and the label and y-range properties also
		/// consult it.
		/// </summary>
		private volatile bool                          created       = false;
		private volatile bool                          use_second_axes = false;

		/// <summary>
		/// Swatch images keyed by Spectrum.Id; an entry is overwritten when the spectrum's color,
		/// width or style changes, and entries are never removed.
		/// </summary>
		private          Dictionary<string, LineStylePixbufCacheEntry>
		                                               line_style_pixbuf_cache_entries = new Dictionary<string, LineStylePixbufCacheEntry>();

		private readonly PlotEngineType                type;
		private volatile int                           plot_type_id;

		private          RubberBandSelection           selection = null;
		private          HorizontalSelection           horizontal_selection;
		private          VerticalSelection             vertical_selection;

		private readonly List<CrossHair>               markers;
		private readonly List<Annotation>              annotations;
		private readonly List<DataSetSelection>        data_set_selections;

		/// <summary>
		/// Change flags set by callers on any thread and consumed by the pass; volatile so the
		/// worker sees writes made outside a lock.
		/// </summary>
		private volatile bool                          lock_axes        = false;
		private volatile bool                          data_sets_changed      = false;
		private volatile bool                          drawable_changed       = false;
		private volatile bool                          refresh_is_pending     = false;
		private volatile bool                          refresh_overlay_is_pending = false;

		private volatile bool                          xaxis_changed = false;
		private volatile bool                          yaxis_changed = false;
		private volatile bool                          plot_changed  = false;
		/// <summary>
		/// is_empty tracks whether the surface has been set up with axes and grid for data. It is
		/// separate from IsEmpty, which looks only at the data sets.
		/// </summary>
		private volatile bool                          is_empty      = true;

		private volatile bool                          reverse_x_axes = false;

		private readonly String                        xlabel = "x";
		private readonly String                        ylabel = "y";

		private volatile bool                          legend_visible = true;

		/// <summary>
		/// YExtendFactor pads the y range by that fraction of its width on each side; YMinRange is
		/// the narrowest extended y range allowed.
		/// </summary>
		public  Double                                 DefaultLineWidth      { get; set; } = 2.0;
		public  Double                                 YExtendFactor         { get; set; } = 0.02;
		public  Double                                 YMinRange             { get; set; } = 1e-3;

		#endregion
		#region Methods

		/// <summary>
		/// Sets up the surface, the four model axes, grid and legend, hooks the legend and overlay
		/// events, starts the worker for the Normal type, and prepares a blank thumbnail.
		/// </summary>
		public
		PlotEngine(PlotEngineType type, Common.Color foreground_color)
		{
			this.type = type;

			plot_surface_2d = new PlotSurface2D();

			__drawables          = new DrawableInfoList();

			__removed_drawables  = Queue.Synchronized(new Queue());
			__added_drawables    = Queue.Synchronized(new Queue());
			__added_bg_drawables = Queue.Synchronized(new Queue());

			__data_sets                   = new Dictionary<string, DataSet>();
			__background_data_sets        = new Dictionary<string, DataSet>();

			selection                     = null;
			markers                       = new List<CrossHair>();
			annotations                   = new List<Annotation>();
			data_set_selections           = new List<DataSetSelection>();

			// Pointer motion and button press/release events are enabled on the widget so its
			// handlers receive them.
			plot_surface_2d.AddEvents((Int32)(global::Gdk.EventMask.PointerMotionMask |
			                                  global::Gdk.EventMask.ButtonPressMask   |
			                                  global::Gdk.EventMask.ButtonReleaseMask));

			// Global bounds start inverted at ±infinity, so the first
			// SetGlobalXMinMax/SetGlobalYMinMax call replaces them outright.
			GlobalXMin = System.Double.PositiveInfinity;
			GlobalYMin = System.Double.PositiveInfinity;
			GlobalXMax = System.Double.NegativeInfinity;
			GlobalYMax = System.Double.NegativeInfinity;

			plot_surface_2d.AutoScaleAutoGeneratedAxes = false;
			plot_surface_2d.AutoScaleTitle             = false;

			// Everything is detached first; each axis is then set to a copy of its model axis
			// below, while the legend is attached only through the AddLegend event or Draw.
			plot_surface_2d.Legend                     = null;
			plot_surface_2d.XAxis1                     = null;
			plot_surface_2d.XAxis2                     = null;
			plot_surface_2d.YAxis1                     = null;
			plot_surface_2d.YAxis2                     = null;

			grid = new XwPlot.Grid
			{
				VerticalGridType   = XwPlot.Grid.GridType.Fine,
				HorizontalGridType = XwPlot.Grid.GridType.Fine,
				MajorGridColor     = Common.Color.BLACK.ToXwtColor(),
				MajorGridDash      = new double[] { 1.0, 2.0 }
			};

			// xaxis1 starts from the raw global bounds and the other axes from the extended ones;
			// all of these still derive from the infinite starting values, so no axis range is
			// finite until data arrives or a setter runs.
			xaxis1 = new LinearAxis(GlobalXMin, GlobalXMax)
			{
				LineColor      = foreground_color.ToXwtColor(),
				LabelColor     = foreground_color.ToXwtColor(),
				TickTextColor  = foreground_color.ToXwtColor(),
				TicksAngle     = 3.0 * Math.PI / 2.0,
				Label          = xlabel
			};

			plot_surface_2d.XAxis1 = new LinearAxis(xaxis1);

			xaxis2 = new LinearAxis(ExtendedGlobalXMin, ExtendedGlobalXMax)
			{
				LineColor      = foreground_color.ToXwtColor(),
				LabelColor     = foreground_color.ToXwtColor(),
				TickTextColor  = foreground_color.ToXwtColor(),
				TicksAngle     = Math.PI / 2.0,
				Label          = xlabel
			};

			plot_surface_2d.XAxis2 = new LinearAxis(xaxis2);

			yaxis1 = new LinearAxis(ExtendedGlobalYMin, ExtendedGlobalYMax)
			{
				LineColor      = foreground_color.ToXwtColor(),
				LabelColor     = foreground_color.ToXwtColor(),
				TickTextColor  = foreground_color.ToXwtColor(),
				TicksAngle     = Math.PI / 2.0,
				Label          = ylabel
			};

			plot_surface_2d.YAxis1 = new LinearAxis(yaxis1);

			yaxis2 = new LinearAxis(ExtendedGlobalYMin, ExtendedGlobalYMax)
			{
				LineColor      = foreground_color.ToXwtColor(),
				LabelColor     = foreground_color.ToXwtColor(),
				TickTextColor  = foreground_color.ToXwtColor(),
				TicksAngle     = 3.0 * Math.PI / 2.0,
				Label          = ylabel
			};

			plot_surface_2d.YAxis2 = new LinearAxis(yaxis2);

			legend = new Legend();

			legend.AttachTo(XwPlot.XAxisPosition.Bottom, XwPlot.YAxisPosition.Right);
			legend.VerticalEdgePlacement   = Legend.Placement.Inside;
			legend.HorizontalEdgePlacement = Legend.Placement.Inside;
			legend.XOffset                 = -9.0;
			legend.YOffset                 = -9.0;
			legend.BackgroundColor         = Xwt.Drawing.Color.FromBytes(255, 255, 255, 190);
			legend.BorderStyle             = LegendBase.BorderType.Line;

			plot_surface_2d.LegendZOrder = Int32.MaxValue;

			// ReSharper disable ΑccessToModifiedClosure

			plot_surface_2d.AddLegend += (object o, EventArgs e) =>
			{
				// Attaches the legend only while LegendVisible is on.
				if (legend_visible)
					plot_surface_2d.Legend = legend;
			};

			plot_surface_2d.AutoRemoveLegend += (object sender, EventArgs e) =>
			{
				// The handler is read again when the posted call runs on the GTK main loop, so a
				// handler removed in between receives nothing.
				if (AutoRemoveLegend != null)
				{
					Gtk.Application.Invoke((_sender, _e) =>
						AutoRemoveLegend?.Invoke(this, EventArgs.Empty));
				}
			};

			// DrawOverlays is attached to the surface's LinesDrawn event; GetBitmap also calls it
			// directly.
			plot_surface_2d.LinesDrawn += DrawOverlays;

			// ReSharper restore ΑccessToModifiedClosure

			switch (this.type)
			{
				case PlotEngineType.Normal:
				// Only Normal engines get the worker thread; a Preview engine changes only through
				// ProcessChanges or the members that touch the surface directly.
				StartAutoUpdate();
				break;

				case PlotEngineType.Preview:
				// Preview engines get a transparent plot area and no legend at all, which also
				// makes EstimatedLegendHeight 0.
				plot_surface_2d.PlotBackColor = Common.Color.TRANSPARENT.ToXwtColor();
				legend                        = null;
				break;
			}

			// Placeholder bitmap whose size __ResetThumbnail reads; it is replaced right after.
			__thumbnail_bitmap = new Xwt.Drawing.ImageBuilder(thumbnail_width, thumbnail_height).
			                     ToBitmap(ImageFormat.ARGB32);

			__thumbnail_plotsurface = new PlotSurface2D()
			{
				AutoScaleAutoGeneratedAxes = false,
				AutoScaleTitle             = false
			};

			__ResetThumbnail();
		}

		public
		PlotEngine(Common.Color foreground_color) :
			this(PlotEngineType.Normal, foreground_color)
		{
		}

		public
		PlotEngine() :
			this(PlotEngineType.Normal, Common.Color.BLACK)
		{
		}

		public
		PlotEngine(PlotEngineType type) :
			this(type, Common.Color.BLACK)
		{
		}

		/// <summary>
		/// Builds an engine of the same type, then takes the source's data sets (in a new
		/// dictionary), legend, grid, view bounds and labels with a transparent background, and
		/// runs one pass at once so the copy has drawables right away.
		/// </summary>
		public
		PlotEngine(PlotEngine plot) :
			this(plot.type, Common.Color.BLACK)
		{
			BackgroundColor = Common.Color.TRANSPARENT;

			DataSets = new Dictionary<string, DataSet>(plot.DataSets);

			legend = plot.legend;
			grid   = plot.grid;

			XMin   = plot.XMin;
			XMax   = plot.XMax;

			YMin   = plot.YMin;
			YMax   = plot.YMax;

			XLabel = plot.XLabel;
			YLabel = plot.YLabel;

			// The DataSets setter raised data_sets_changed, so this pass builds the drawables, and
			// the axis setters' changes are applied in the same pass.
			__ProcessChanges();
		}

		/// <summary>
		/// Worker loop: runs the same stages as __ProcessChanges every 20 ms, checking
		/// __thread_running after each stage so StopAutoUpdate or Dispose takes effect within one
		/// stage. __thread_exited is cleared on entry and set after the loop so Dispose knows when
		/// it is done.
		/// </summary>
		private void
		__DoProcessChanges()
		{
			__thread_exited = false;

			while (true)
			{
				__ProcessAxesChanges();

				if (!__thread_running)
					break;

				__ProcessDataSets();

				if (!__thread_running)
					break;

				__ProcessDrawables();

				if (!__thread_running)
					break;

				__ProcessRefreshs();

				if (!__thread_running)
					break;

				__ProcessDelegates();

				if (!__thread_running)
					break;

				Thread.Sleep(20);
			}

			__thread_exited = true;
		}

		/// <summary>
		/// One synchronous pass. The order matters: data sets must be turned into queued drawables
		/// before __ProcessDrawables dequeues them, and the refresh and event stages read flags set
		/// by the earlier stages.
		/// </summary>
		private void
		__ProcessChanges()
		{
			__ProcessAxesChanges();
			__ProcessDataSets();
			__ProcessDrawables();

			__ProcessRefreshs();
			__ProcessDelegates();
		}

		/// <summary>
		/// Copies model axis bounds, labels and the reverse flag onto the surface's axes. Values
		/// are read and the flag cleared under lock(this), then written under
		/// lock(plot_surface_2d); each field is written only when it differs (bounds by more than
		/// TOLERANCE), and any write requests a full refresh and a PlotChanged. A surface axis that
		/// is null, as after Clear, is skipped.
		/// </summary>
		private void
		__ProcessAxesChanges()
		{
			if (xaxis_changed)
			{
				Double min, max, second_min, second_max;
				String label, second_label;

				lock (this)
				{
					min         = xaxis1.WorldMin;
					max         = xaxis1.WorldMax;
					label       = xaxis1.Label;

					second_min  = xaxis2.WorldMin;
					second_max  = xaxis2.WorldMax;
					second_label= xaxis2.Label;

					// Clearing the flag in the same lock as the read means a setter that runs
					// afterwards sets it again, and its value is picked up next pass.
					xaxis_changed = false;
				}

				lock (plot_surface_2d)
				{
					if (plot_surface_2d.XAxis1 != null)
					{
						if (Math.Abs(plot_surface_2d.XAxis1.WorldMin - min) > TOLERANCE)
						{
							plot_surface_2d.XAxis1.WorldMin = min;
							refresh_is_pending = true;
							plot_changed       = true;
						}

						if (Math.Abs(plot_surface_2d.XAxis1.WorldMax - max) > TOLERANCE)
						{
							plot_surface_2d.XAxis1.WorldMax = max;
							refresh_is_pending = true;
							plot_changed       = true;
						}

						if (plot_surface_2d.XAxis1.Label != label)
						{
							plot_surface_2d.XAxis1.Label = label;
							refresh_is_pending = true;
							plot_changed       = true;
						}

						// Reversal is applied only when xaxis_changed is set, which is why
						// ReverseXAxes sets that flag.
						if (plot_surface_2d.XAxis1.Reversed != reverse_x_axes)
						{
							plot_surface_2d.XAxis1.Reversed = reverse_x_axes;
							refresh_is_pending = true;
							plot_changed       = true;
						}
					}

					if (plot_surface_2d.XAxis2 != null)
					{
						if (Math.Abs(plot_surface_2d.XAxis2.WorldMin - second_min) > TOLERANCE)
						{
							plot_surface_2d.XAxis2.WorldMin = second_min;
							refresh_is_pending = true;
							plot_changed       = true;
						}

						if (Math.Abs(plot_surface_2d.XAxis2.WorldMax - second_max) > TOLERANCE)
						{
							plot_surface_2d.XAxis2.WorldMax = second_max;
							refresh_is_pending = true;
							plot_changed       = true;
						}

						if (plot_surface_2d.XAxis2.Label != second_label)
						{
							plot_surface_2d.XAxis2.Label = second_label;
							refresh_is_pending = true;
							plot_changed       = true;
						}

						if (plot_surface_2d.XAxis2.Reversed != reverse_x_axes)
						{
							plot_surface_2d.XAxis2.Reversed = reverse_x_axes;
							refresh_is_pending = true;
							plot_changed       = true;
						}
					}
				}
			}

			// Same as the x branch, except the y axes have no reversal.
			if (yaxis_changed)
			{
				Double min, max, second_min, second_max;
				String label, second_label;

				lock (this)
				{
					min         = yaxis1.WorldMin;
					max         = yaxis1.WorldMax;
					label       = yaxis1.Label;

					second_min  = yaxis2.WorldMin;
					second_max  = yaxis2.WorldMax;
					second_label= yaxis2.Label;

					yaxis_changed = false;
				}

				lock (plot_surface_2d)
				{
					if (plot_surface_2d.YAxis1 != null)
					{
						if (Math.Abs(plot_surface_2d.YAxis1.WorldMin - min) > TOLERANCE)
						{
							plot_surface_2d.YAxis1.WorldMin = min;
							refresh_is_pending = true;
							plot_changed       = true;
						}

						if (Math.Abs(plot_surface_2d.YAxis1.WorldMax - max) > TOLERANCE)
						{
							plot_surface_2d.YAxis1.WorldMax = max;
							refresh_is_pending = true;
							plot_changed       = true;
						}

						if (plot_surface_2d.YAxis1.Label != label)
						{
							plot_surface_2d.YAxis1.Label = label;
							refresh_is_pending = true;
							plot_changed       = true;
						}
					}

					if (plot_surface_2d.YAxis2 != null)
					{
						if (Math.Abs(plot_surface_2d.YAxis2.WorldMin - second_min) > TOLERANCE)
						{
							plot_surface_2d.YAxis2.WorldMin = second_min;
							refresh_is_pending = true;
							plot_changed       = true;
						}

						if (Math.Abs(plot_surface_2d.YAxis2.WorldMax - second_max) > TOLERANCE)
						{
							plot_surface_2d.YAxis2.WorldMax = second_max;
							refresh_is_pending = true;
							plot_changed       = true;
						}

						if (plot_surface_2d.YAxis2.Label != second_label)
						{
							plot_surface_2d.YAxis2.Label = second_label;
							refresh_is_pending = true;
							plot_changed       = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Turns the data set collections into drawables. For each visible set, background sets
		/// first, a drawable already built for its Guid is kept and only its ZOrder updated.
		/// Otherwise a drawable with the same Id but another Guid is queued for removal, a new
		/// drawable is built and queued, and the global bounds are widened. Drawables still in the
		/// snapshot afterwards belong to sets that are gone or invisible and are queued for
		/// removal; the thumbnail is then rebuilt.
		/// </summary>
		private void
		__ProcessDataSets()
		{
			lock (this)
			{
				if (!data_sets_changed)
					return;

				data_sets_changed = false;

				// Snapshot: each kept Guid is struck out of it, so whatever remains at the end is
				// stale.
				var old_drawables = new DrawableInfoList(__drawables);

				// With no foreground sets, the whole plot is cleared on the GTK thread even if
				// background sets exist, and nothing else in this pass runs.
				if (__data_sets.Count == 0)
				{
					Gtk.Application.Invoke((object sender, EventArgs e) =>
					{
						DataSetSelections.Clear();
						Clear();
					} );

					return;
				}

				var ds_list = new List<DataSet>(__background_data_sets.Values);

				ds_list.AddRange(__data_sets.Values);

				foreach (var ds in ds_list)
				{
					if (ds.IsVisible)
					{
						if (__drawables.ContainsKey(ds.Guid))
						{
							old_drawables.Remove(ds.Guid);
							__drawables[ds.Guid].ZOrder = ds.ZOrder;
						}
						else
						{
							// Guid.Empty marks no match; a data set re-created under the same Id
							// with a new Guid replaces the old drawable instead of being drawn
							// twice.
							var old_guid = Guid.Empty;

							foreach (var guid in __drawables.Keys)
							{
								if (__drawables[guid].Id == ds.Id)
								{
									old_guid = guid;
									break;
								}
							}

							if (old_guid != Guid.Empty)
							{
								__removed_drawables.Enqueue(__drawables[old_guid].Drawable);
								__drawables.Remove(old_guid);
							}

							var drawable = __CreateDrawable(ds);

							if (ds.IsBackground)
							{
								__added_bg_drawables.Enqueue(drawable);
							}
							else
							{
								__added_drawables.Enqueue(drawable);
							}

							__drawables.Add(ds.Guid, new DrawableInfo(drawable, ds));
							// SetGlobalMinMax skips background sets, and here bounds are only
							// widened, never shrunk; FitView recomputes them from scratch.
							SetGlobalMinMax(ds);

							drawable_changed = true;
						}
					}
				}

				foreach (var old_drawable in old_drawables.Values)
				{
					__removed_drawables.Enqueue(old_drawable.Drawable);
					__drawables.Remove(old_drawable.Guid);

					drawable_changed = true;
				}

				__CreateThumbnail();
			}
		}

		/// <summary>
		/// Applies the queued changes to the surface. On the first change after construction or
		/// Clear it installs fresh copies of the model axes, plus the grid and crosshair cursor
		/// (Normal) or hidden axes and no legend (Preview). It then removes and adds queued
		/// drawables, raises the data set events on the GTK thread, and reorders the surface so the
		/// grid is painted first and the drawables follow GetSortedGuids.
		/// </summary>
		private void
		__ProcessDrawables()
		{
			lock (this)
			{
				if (!drawable_changed)
					return;

				drawable_changed = false;

				var added_something   = false;
				var something_changed = false;

				if (is_empty)
				{
					is_empty                = false;

					plot_surface_2d.XAxis1  = new LinearAxis(xaxis1);

					plot_surface_2d.YAxis1  = new LinearAxis(yaxis1);

					plot_surface_2d.XAxis2  = new LinearAxis(xaxis2);

					plot_surface_2d.YAxis2  = new LinearAxis(yaxis2);

					if (reverse_x_axes)
					{
						plot_surface_2d.XAxis1.Reversed = true;
						plot_surface_2d.XAxis2.Reversed = true;
					}

					switch (type)
					{
						case PlotEngineType.Normal:
						plot_surface_2d.Add(grid);

						Gtk.Application.Invoke((_, __) =>
						{
							if (GtkWidget.Window != null)
								GtkWidget.Window.Cursor = new global::Gdk.Cursor(global::Gdk.Display.Default, global::Gdk.CursorType.Tcross);
						} );

						break;

						case PlotEngineType.Preview:
						plot_surface_2d.XAxis1.Hidden = true;
						plot_surface_2d.YAxis1.Hidden = true;
						plot_surface_2d.XAxis2.Hidden = true;
						plot_surface_2d.YAxis2.Hidden = true;
						plot_surface_2d.Legend        = null;
						break;
					}
				}

				// Without a background plot the top and right axes are taken off the surface;
				// SetBackgroundPlot puts them back.
				if (__background_data_sets.Count == 0)
				{
					plot_surface_2d.XAxis2 = null;
					plot_surface_2d.YAxis2 = null;
				}

				// Each removed drawable requests a full refresh, while DataSetRemoved is raised
				// once per batch.
				if (__removed_drawables.Count > 0)
				{
					while (__removed_drawables.Count > 0)
					{
						var drawable = __removed_drawables.Dequeue() as IDrawable;

						if (drawable != null)
						{
							plot_surface_2d.Remove(drawable, false);

							// ReSharper disable once RedundantAssignment
							drawable = null;

							refresh_is_pending   = true;
						}
					}

					if (DataSetRemoved != null)
					{
						Gtk.Application.Invoke((object sender, EventArgs e) =>
						{
							DataSetRemoved(this, EventArgs.Empty);
						} );
					}

					something_changed = true;
				}

				if (__added_bg_drawables.Count > 0)
				{
					while (__added_bg_drawables.Count > 0)
					{
						var drawable = __added_bg_drawables.Dequeue() as IDrawable;

						if (drawable != null)
						{
							// Background drawables go on the top/right axes, whose bounds are
							// copied again from xaxis2/yaxis2 after each add.
							plot_surface_2d.Add(drawable, XwPlot.XAxisPosition.Top, XwPlot.YAxisPosition.Right);

							plot_surface_2d.XAxis2.WorldMin = xaxis2.WorldMin;
							plot_surface_2d.XAxis2.WorldMax = xaxis2.WorldMax;

							plot_surface_2d.YAxis2.WorldMin = yaxis2.WorldMin;
							plot_surface_2d.YAxis2.WorldMax = yaxis2.WorldMax;

							refresh_is_pending = true;
						}
					}

					added_something   = true;
					something_changed = true;
				}

				if (__added_drawables.Count > 0)
				{
					while (__added_drawables.Count > 0)
					{
						var drawable = __added_drawables.Dequeue() as IDrawable;

						if (drawable != null)
						{
							// With use_second_axes the drawable keeps the bottom x axis but uses
							// the right y axis; only the y axis in use gets its bounds copied from
							// its model axis.
							if (use_second_axes)
							{
								plot_surface_2d.Add(drawable, XwPlot.XAxisPosition.Bottom, XwPlot.YAxisPosition.Right);

								plot_surface_2d.YAxis2.WorldMin = yaxis2.WorldMin;
								plot_surface_2d.YAxis2.WorldMax = yaxis2.WorldMax;
							}
							else
							{
								plot_surface_2d.Add(drawable, XwPlot.XAxisPosition.Bottom, XwPlot.YAxisPosition.Left);

								plot_surface_2d.YAxis1.WorldMin = yaxis1.WorldMin;
								plot_surface_2d.YAxis1.WorldMax = yaxis1.WorldMax;
							}

							plot_surface_2d.XAxis1.WorldMin = xaxis1.WorldMin;
							plot_surface_2d.XAxis1.WorldMax = xaxis1.WorldMax;

							refresh_is_pending = true;
						}
					}

					added_something   = true;
					something_changed = true;
				}

				if (added_something && DataSetAdded != null)
				{
					Gtk.Application.Invoke((object sender, EventArgs e) =>
					{
						DataSetAdded(this, EventArgs.Empty);
					} );
				}

				if (something_changed && DataSetsChanged != null)
				{
					Gtk.Application.Invoke((object sender, EventArgs e) =>
					{
						DataSetsChanged(this, EventArgs.Empty);
					} );
				}

				// This replaces any value set earlier in the pass, for example by
				// __ProcessAxesChanges, with whether drawables were added or removed.
				plot_changed = something_changed;

				if (something_changed)
				{
					lock (plot_surface_2d)
					{
						// Rebuilds the surface's three parallel lists in place. Working copies are
						// taken first; j is the next slot to write, and each moved entry is
						// removed from all three copies together so their indexes stay aligned.
						// Whatever was not moved keeps its relative order at the end.
						var sorted_guids = __drawables.GetSortedGuids();

						var __xaxis_positions   = new List<object>(plot_surface_2d.XAxisPositions.ToArray());
						var __yaxis_positions   = new List<object>(plot_surface_2d.YAxisPositions.ToArray());
						var drawables           = new List<object>(plot_surface_2d.Drawables.ToArray());

						// ReSharper disable once TooWideLocalVariableScope
						var j = 0;

						// put grid on bottom
						for (var k = 0; k < drawables.Count; ++k)
						{
							// Only the first grid is moved; breaking out also stops the loop from
							// walking lists it has just shortened.
							if (drawables[k] is XwPlot.Grid)
							{
								plot_surface_2d.XAxisPositions[j] = __xaxis_positions[k];
								plot_surface_2d.YAxisPositions[j] = __yaxis_positions[k];
								plot_surface_2d.Drawables[j++]    = drawables[k];

								__xaxis_positions.RemoveAt(k);
								__yaxis_positions.RemoveAt(k);

								drawables.RemoveAt(k);

								break;
							}
						}

						foreach (var sorted_guid in sorted_guids)
						{
							// Each drawable is found in the working copy by reference, so its axis
							// positions move with it.
							var drawable = this.__drawables[sorted_guid].Drawable;

							if (drawables.Contains(drawable))
							{
								var i = drawables.IndexOf(drawable);

								plot_surface_2d.XAxisPositions[j] = __xaxis_positions[i];
								plot_surface_2d.YAxisPositions[j] = __yaxis_positions[i];
								plot_surface_2d.Drawables[j++]    = drawables[i];

								__xaxis_positions.RemoveAt(i);
								__yaxis_positions.RemoveAt(i);

								drawables.RemoveAt(i);
							}
						}

						for (var k = 0; k < drawables.Count; ++k)
						{
							plot_surface_2d.XAxisPositions[j] = __xaxis_positions[k];
							plot_surface_2d.YAxisPositions[j] = __yaxis_positions[k];
							plot_surface_2d.Drawables[j++]    = drawables[k];
						}
					}

					plot_surface_2d.CheckLegendSize();
				}
			}
		}

		/// <summary>
		/// Runs pending cache updates until none are left. A full update clears both flags;
		/// otherwise only overlays are updated. The redraw and Refreshed are posted to the GTK
		/// thread only after an update during which no new request arrived, so requests that keep
		/// coming delay the redraw until they stop.
		/// </summary>
		private void
		__ProcessRefreshs()
		{
			while (refresh_is_pending || refresh_overlay_is_pending)
			{
				lock (this)
				{
					if (refresh_is_pending)
					{
						refresh_is_pending         = false;
						refresh_overlay_is_pending = false;
						plot_surface_2d.UpdateCache();
					}
					else
					{
						refresh_overlay_is_pending = false;
						plot_surface_2d.UpdateCache(true);
					}
				}

				if ((!refresh_is_pending) && (!refresh_overlay_is_pending))
				{
					Gtk.Application.Invoke((object sender, EventArgs e) =>
					{
						plot_surface_2d.QueueDrawArea();
						Refreshed?.Invoke(this, EventArgs.Empty);
					} );
				}
			}
		}

		/// <summary>
		/// Raises PlotChanged on the GTK thread once per pass that changed the plot. PlotCreated is
		/// raised at most once, on the first such pass that finds a handler attached; until then
		/// created stays false.
		/// </summary>
		private void
		__ProcessDelegates()
		{
			if (!plot_changed)
				return;

			plot_changed = false;

			if (PlotChanged != null)
			{
				Gtk.Application.Invoke((object sender, EventArgs e) =>
				{
					PlotChanged(this, EventArgs.Empty);
				} );
			}

			if (!created && PlotCreated != null)
			{
				created = true;

				Gtk.Application.Invoke((object sender, EventArgs e) =>
				{
					PlotCreated(this, EventArgs.Empty);
				} );
			}
		}

		/// <summary>
		/// Builds the XwPlot drawable for a data set, writing defaults into the data set itself:
		/// blue when its color is EMPTY and DefaultLineWidth when its width is under 1. Continuous
		/// sets become lines or a filled region, drop-point sets become unfilled red markers with
		/// drop lines, and the rest become markers in the set's color. Marker types are found by
		/// name, so each MarkerStyle name must exist in Marker.MarkerType or Enum.Parse throws.
		/// </summary>
		private IDrawable
		__CreateDrawable(DataSet ds)
		{
			if (ds.Color.Equals(Common.Color.EMPTY))
				ds.Color = Common.Color.FromRgba(0, 0, 1, 1);

			if (ds.LineWidth < 1.0)
				ds.LineWidth = (float) DefaultLineWidth;

			if (ds.IsContinuous)
			{
				var plot = new LinePlot
				{
					AbscissaData = ds.X,
					OrdinateData = ds.Y,
					Gaps         = ds.Gaps,
					LineColor    = ds.Color.ToXwtColor(),
					LineWidth    = ds.LineWidth,
					LineDash     = Common.DrawingContext.GetDashing(ds.LineStyle, ds.LineWidth)
				};

				if (!String.IsNullOrEmpty(ds.Label))
					plot.Label = ds.Label;

				// A region fills between the data line and a second line derived from the data set
				// with its arithmetic operators and RegionFillLimit; both borders share the data
				// line's pen.
				if (ds.IsRegion)
				{
					var filler = ds * 0.0 + ds.RegionFillLimit;

					var plot0 = new LinePlot
					{
						AbscissaData = filler.X,
						OrdinateData = filler.Y,
						LineColor    = plot.LineColor,
						LineWidth    = plot.LineWidth,
						LineDash     = plot.LineDash
					};

					return new FilledRegion(plot0, plot) { FillColor = ds.Color.ToXwtColor() };
				}

				return plot;
			}

			if (ds.IsDropPoint)
			{
				var plot = new PointPlot() as PointPlot;

				plot.Marker.DropLine   = true;
				plot.Marker.LineColor  = Common.Color.FromRgba(1, 0, 0, 1).ToXwtColor();

				plot.Marker.Filled     = false;

				plot.Marker.Type       = (Marker.MarkerType) Enum.Parse(typeof (Marker.MarkerType), ds.MarkerStyle.ToString());
				plot.Marker.Size       = 8;
				plot.Marker.LineWidth  = 2;

				plot.AbscissaData      = ds.X;
				plot.OrdinateData      = ds.Y;

				if (!String.IsNullOrEmpty(ds.Label))
					plot.Label         = ds.Label;

				return plot;
			}
			else
			{
				var plot = new PointPlot(new Marker((Marker.MarkerType) Enum.Parse(typeof (Marker.MarkerType), ds.MarkerStyle.ToString()),
				                                                                   8,
				                                                                   ds.Color.ToXwtColor()) { LineWidth = 2 })
				{
					AbscissaData = ds.X,
					OrdinateData = ds.Y,
				};

				if (!String.IsNullOrEmpty(ds.Label))
					plot.Label = ds.Label;

				return plot;
			}
		}

		/// <summary>
		/// Replaces the thumbnail with an image of the same size filled with Common.Color.EMPTY.
		/// </summary>
		private
		void __ResetThumbnail()
		{
			var bi = new Xwt.Drawing.ImageBuilder(__thumbnail_bitmap.Width, __thumbnail_bitmap.Height);
			var ctx = bi.Context;

			ctx.SetColor(Common.Color.EMPTY.ToXwtColor());
			ctx.Fill();

			__thumbnail_bitmap = bi.ToBitmap(Xwt.Drawing.ImageFormat.ARGB32);

			__thumbnail_pixbuf = (Xwt.Toolkit.GetBackend(__thumbnail_bitmap) as GtkImage).ToPixbuf(__thumbnail_bitmap.Width, __thumbnail_bitmap.Height);
		}

		/// <summary>
		/// Light gray thumbnail shown when building the real one failed.
		/// </summary>
		private
		void __ErrorThumbnail()
		{
			var bi = new Xwt.Drawing.ImageBuilder(__thumbnail_bitmap.Width, __thumbnail_bitmap.Height);
			var ctx = bi.Context;

			ctx.SetColor(Xwt.Drawing.Color.FromName("lightgray"));
			ctx.Fill();

			__thumbnail_bitmap = bi.ToBitmap(Xwt.Drawing.ImageFormat.ARGB32);

			__thumbnail_pixbuf = (Xwt.Toolkit.GetBackend(__thumbnail_bitmap) as GtkImage).ToPixbuf(__thumbnail_bitmap.Width, __thumbnail_bitmap.Height);
		}

		/// <summary>
		/// Draws every visible, non-preview foreground data set as a 1 px line on the separate
		/// thumbnail surface, fits the hidden axes to their joint bounds, renders into a fresh
		/// bitmap with a light gray frame, and swaps the result in. Any exception is logged and
		/// leaves the error thumbnail; with no data sets at all the current thumbnail is kept.
		/// </summary>
		private
		void __CreateThumbnail()
		{
			try
			{
				if (__data_sets.Count == 0)
					return;

				// Drops the thumbnail surface's previous lines, since every visible set is added
				// again below.
				__thumbnail_plotsurface.Clear();

				__thumbnail_plotsurface.PlotBackColor = Common.Color.EMPTY.ToXwtColor();

				var x_min = Double.MaxValue;
				var y_min = Double.MaxValue;
				var x_max = Double.MinValue;
				var y_max = Double.MinValue;

				var is_empty = true;

				foreach (var ds in DataSets.Values)
				{
					if (ds.IsVisible && !ds.IsPreview)
					{
						var plot = new LinePlot
						{
							AbscissaData = ds.X,
							OrdinateData = ds.Y,
							LineColor    = ds.Color.ToXwtColor(),
							LineWidth    = 1
						};

						double x_min0, x_max0, y_min0, y_max0;

						x_min0 = ds.XMin();
						x_max0 = ds.XMax();

						// A set whose y bounds throw NotFiniteNumberException takes the running y
						// range, so it does not widen it.
						try
						{
							y_min0 = ds.YMin();
							y_max0 = ds.YMax();
						}
						catch (NotFiniteNumberException)
						{
							y_min0 = y_min;
							y_max0 = y_max;
						}

						if (x_min0 < x_min) x_min = x_min0;
						if (x_max0 > x_max) x_max = x_max0;
						if (y_min0 < y_min) y_min = y_min0;
						if (y_max0 > y_max) y_max = y_max0;

						__thumbnail_plotsurface.Add(plot);

						is_empty = false;
					}
				}

				if (is_empty)
				{
					__ResetThumbnail();
					return;
				}

				// If a set reported an infinite y bound, the thumbnail uses 0..1 for y instead.
				if (Double.IsInfinity(y_min) || Double.IsInfinity(y_max))
				{
					y_min = 0;
					y_max = 1;
				}

				__thumbnail_plotsurface.XAxis1.WorldMin = x_min;
				__thumbnail_plotsurface.XAxis1.WorldMax = x_max;

				__thumbnail_plotsurface.YAxis1.WorldMin = y_min;
				__thumbnail_plotsurface.YAxis1.WorldMax = y_max;

				__thumbnail_plotsurface.XAxis1.Hidden  = true;
				__thumbnail_plotsurface.YAxis1.Hidden  = true;

				__thumbnail_plotsurface.XAxis1.Reversed = reverse_x_axes;

				var bi = new Xwt.Drawing.ImageBuilder(__thumbnail_bitmap.Width, __thumbnail_bitmap.Height);
				var ctx = bi.Context;

				ctx.SetColor(Common.Color.TRANSPARENT.ToXwtColor());
				ctx.Fill();

				// The surface is drawn from 8 px left of the bitmap's edge and 76 px wide, so part
				// of it falls outside the 60 px image; the frame is stroked at (0, 8) with size 59
				// × 25.
				var bounds = new Xwt.Rectangle(-8, 0, 76, 40);
				__thumbnail_plotsurface.Draw(ctx, bounds);

				ctx.SetColor(Xwt.Drawing.Color.FromName("lightgray"));
				ctx.Rectangle(0, 8, 59, 25);
				ctx.Stroke();

				__thumbnail_bitmap = bi.ToBitmap(Xwt.Drawing.ImageFormat.ARGB32);

				__thumbnail_pixbuf = (Xwt.Toolkit.GetBackend(__thumbnail_bitmap) as GtkImage).ToPixbuf(__thumbnail_bitmap.Width, __thumbnail_bitmap.Height);
			}
			catch (Exception e)
			{
				Console.WriteLine("Exception in PlotEngine.__CreateThumbnail: " + e.ToString());
				__ErrorThumbnail();
			}
		}

		public void __AsyncRefresh()
		{
			Refresh();
		}

		public event EventHandler<EventArgs> Refreshed;

		public event EventHandler<EventArgs> DataSetAdded;
		public event EventHandler<EventArgs> DataSetRemoved;
		public event EventHandler<EventArgs> DataSetsChanged;

		public event	EventHandler<EventArgs>   PlotChanged;
		public event	EventHandler<EventArgs>   PlotCreated;

		public event	EventHandler<EventArgs>   AutoRemoveLegend;

		public event	EventHandler<EventArgs>   XAxesReversed;

		/// <summary>
		/// Stops the worker loop and blocks, polling every 5 ms, until it has left the loop; with
		/// no running loop it returns at once.
		/// </summary>
		public void
		Dispose()
		{
			if (__thread_running)
			{
				__thread_running = false;

				while (!__thread_exited)
					Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Makes the next pass raise PlotChanged.
		/// </summary>
		public void
		NotifyPlotChanges()
		{
			lock (plot_surface_2d)
			{
				plot_changed = true;
			}
		}

		/// <summary>
		/// Removes the foreground data sets, queued and placed drawables, surface contents and
		/// axes, and resets the global bounds so the next data starts a fresh range. The data set
		/// part and the DataSetRemoved and DataSetsChanged events, raised on the calling thread,
		/// run only if the surface had been set up; clearing the surface, requesting a refresh and
		/// resetting the cursor always happen. Background data sets are kept.
		/// </summary>
		public void
		Clear()
		{
			if (!is_empty)
			{
				lock (this)
				{
					__data_sets.Clear();

					__removed_drawables.Clear();
					__added_drawables.Clear();
					__added_bg_drawables.Clear();

					__drawables.Clear();

					// Makes the next __ProcessDrawables install axes, grid and cursor again.
					is_empty           = true;

					plot_changed       = true;

					__ResetThumbnail();
				}

				if (DataSetRemoved  != null) DataSetRemoved (this, EventArgs.Empty);
				if (DataSetsChanged != null) DataSetsChanged(this, EventArgs.Empty);
			}

			plot_surface_2d.Clear();

			refresh_is_pending = true;

			plot_surface_2d.XAxis1 = null;
			plot_surface_2d.YAxis1 = null;
			plot_surface_2d.XAxis2 = null;
			plot_surface_2d.YAxis2 = null;

			GlobalXMin = double.PositiveInfinity;
			GlobalYMin = double.PositiveInfinity;
			GlobalXMax = double.NegativeInfinity;
			GlobalYMax = double.NegativeInfinity;

			if (GtkWidget.Window != null)
				GtkWidget.Window.Cursor = new global::Gdk.Cursor(global::Gdk.Display.Default, global::Gdk.CursorType.Arrow);
		}

		/// <summary>
		/// Runs one synchronous pass with a forced data set rebuild, but only while no worker
		/// thread has ever been created; Normal engines start one in the constructor, so for them
		/// it does nothing.
		/// </summary>
		public void
		ProcessChanges()
		{
			if (do_process_changes != null)
				return;

			data_sets_changed = true;
			__ProcessChanges();
		}

		public void
		Refresh()
		{
			Refresh(false);
		}

		/// <summary>
		/// Repaints on the calling thread: updates the surface cache (overlays only if asked),
		/// queues a redraw and raises Refreshed, which is raised even when the update threw.
		/// </summary>
		public void
		Refresh(bool only_overlays)
		{
			try
			{
				plot_surface_2d.UpdateCache(only_overlays);
				plot_surface_2d.QueueDrawArea();
			}
			catch (Exception e)
			{
				System.Console.WriteLine("Exception in PlotEngine.Refresh(): " + e.Message);
			}

			Refreshed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Adds or replaces a data set by Id and marks data sets changed; DataSetAdded is raised at
		/// once on the calling thread, before a pass has built the drawable.
		/// </summary>
		public void
		AddDataSet(DataSet ds)
		{
			lock (this)
			{
				// Iterating over a copy of the keys lets the dictionary change inside the loop.
				foreach (String key in new List<String>(__data_sets.Keys))
				{
					if (key == ds.Id)
						__data_sets.Remove(key);
				}

				__data_sets.Add(ds.Id, ds);

				data_sets_changed = true;
			}

			DataSetAdded?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Recomputes the global bounds from the visible foreground data sets and sets the view to
		/// the extended bounds. If data sets exist but none is visible, it logs and leaves the view
		/// alone; with no data sets at all the bounds are not reset and the view is set from
		/// whatever they hold.
		/// </summary>
		public void
		FitView()
		{
			// ReSharper disable once InconsistentlySynchronizedField

			var initialized = false;

			lock (this)
			{
				foreach (var ds in __data_sets.Values)
				{
					if (ds.IsVisible)
					{
						if (!initialized)
						{
							GlobalXMax  = double.NegativeInfinity;
							GlobalYMax  = double.NegativeInfinity;
							GlobalXMin  = double.PositiveInfinity;
							GlobalYMin  = double.PositiveInfinity;

							initialized = true;
						}

						SetGlobalMinMax(ds);
					}
				}
			}

			if (__data_sets.Count > 0 && !initialized)
			{
				Console.WriteLine("Cannot fit plot if all datasets are set invisible.");
				return;
			}

			// ReSharper disable once InconsistentlySynchronizedField
			XMin = ExtendedGlobalXMin;
			// ReSharper disable once InconsistentlySynchronizedField
			XMax = ExtendedGlobalXMax;
			// ReSharper disable once InconsistentlySynchronizedField
			YMin = ExtendedGlobalYMin;
			// ReSharper disable once InconsistentlySynchronizedField
			YMax = ExtendedGlobalYMax;
		}

		/// <summary>
		/// Widens the global x bounds to include the given range; it never narrows them.
		/// </summary>
		public void
		SetGlobalXMinMax(double x_min, double x_max)
		{
			if (GlobalXMin > x_min)
				GlobalXMin = x_min;

			if (GlobalXMax < x_max)
				GlobalXMax = x_max;
		}

		/// <summary>
		/// Sets the global x bounds to exactly the given values, so unlike the two-argument form it
		/// can narrow them.
		/// </summary>
		public void
		SetGlobalXMinMax(double x_min, double x_max, bool force)
		{
			GlobalXMin = x_min;
			GlobalXMax = x_max;
		}

		public void
		SetGlobalYMinMax(double y_min, double y_max)
		{
			if (GlobalYMin > y_min)
				GlobalYMin = y_min;

			if (GlobalYMax < y_max)
				GlobalYMax = y_max;
		}

		/// <summary>
		/// Widens the global bounds by one foreground data set; background sets are skipped. If
		/// reading its bounds throws, the message is logged and a fixed fallback range is used
		/// instead.
		/// </summary>
		private void
		SetGlobalMinMax(DataSet ds)
		{
			if (ds.IsBackground)
				return;

			double x_min, x_max, y_min, y_max;

			try
			{
				x_min = ds.XMin();
				x_max = ds.XMax();

				y_min = ds.YMin();
				y_max = ds.YMax();
			}
			catch (Exception e)
			{
				Console.WriteLine("Cannot set global Min-Max: " + e.Message);
				Console.WriteLine("Setting default values...");

				x_min = 1000;
				x_max = 1900;

				y_min = 0;
				y_max = 1;
			}

			SetGlobalXMinMax(x_min, x_max);
			SetGlobalYMinMax(y_min, y_max);
		}

		/// <summary>
		/// Maps a pan position and zoom factor to an x window. Its width is the extended range
		/// divided by zoom, and pan slides it across the remaining slack, counting up from
		/// GlobalXMin, or down from GlobalXMax when reversed. Example: extended and global 0..100,
		/// zoom 2, pan 0.5 gives width 50, slack 50, window 25..75; pan 0 gives 0..50, or 50..100
		/// reversed.
		/// </summary>
		public void
		GetXMinMax(double pan, double zoom, out double min, out double max)
		{
			var delta_x = ExtendedGlobalXMax - ExtendedGlobalXMin;
			var delta_x_zoom = delta_x / zoom;
			var range = delta_x - delta_x_zoom;

			if (reverse_x_axes)
			{
				max = GlobalXMax - pan * range;
				min = GlobalXMax - pan * range - delta_x_zoom;
			}
			else
			{
				min = GlobalXMin + pan * range;
				max = GlobalXMin + pan * range + delta_x_zoom;
			}
		}

		/// <summary>
		/// Same mapping for y from the extended minimum, with pan inverted so 0 shows the top of
		/// the range. Example: extended 0..10, zoom 2: pan 0 gives 5..10, pan 1 gives 0..5.
		/// </summary>
		public void
		GetYMinMax(double pan, double zoom, out double min, out double max)
		{
			var y_min        = ExtendedGlobalYMin;
			var delta_y      = ExtendedGlobalYMax - y_min;

			var delta_y_zoom = delta_y / zoom;
			var range        = delta_y - delta_y_zoom;

			min = y_min + (1.0 - pan) * range;
			max = y_min + (1.0 - pan) * range + delta_y_zoom;
		}

		/// <summary>
		/// Writes each bound only when it moved by more than TOLERANCE, so an unchanged bound
		/// triggers no axis change.
		/// </summary>
		public void
		SetXAxis(double pan, double zoom)
		{
			double x_min, x_max;

			GetXMinMax(pan, zoom, out x_min, out x_max);

			if (Math.Abs(XMin - x_min) > TOLERANCE)
				XMin = x_min;

			if (Math.Abs(XMax - x_max) > TOLERANCE)
				XMax = x_max;
		}

		public void
		SetYAxis(double pan, double zoom)
		{
			double y_min, y_max;

			GetYMinMax(pan, zoom, out y_min, out y_max);

			if (Math.Abs(YMin - y_min) > TOLERANCE)
				YMin = y_min;

			if (Math.Abs(YMax - y_max) > TOLERANCE)
				YMax = y_max;
		}

		public double
		GetWorldXCoord(int x)
		{
			return GetWorldXCoord(x, true);
		}

		public double
		GetWorldYCoord(int y)
		{
			return GetWorldYCoord(y, true);
		}

		/// <summary>
		/// Converts a widget x pixel to a world x through the surface's bottom axis and its
		/// physical axis cache; returns NaN while the surface has no bottom axis, as after Clear.
		/// </summary>
		public double
		GetWorldXCoord(int x, bool clip)
		{
			if (plot_surface_2d?.XAxis1 == null)
				return double.NaN;

			var phys_point = new Xwt.Point((double)x, 0.0);

			var phys_axis_min = plot_surface_2d.PhysicalXAxis1Cache.PhysicalMin;
			var phys_axis_max = plot_surface_2d.PhysicalXAxis1Cache.PhysicalMax;

			return plot_surface_2d.XAxis1.PhysicalToWorld(phys_point, phys_axis_min, phys_axis_max, clip);
		}

		/// <summary>
		/// Y counterpart using the left axis; NaN while the surface has no left axis.
		/// </summary>
		public double
		GetWorldYCoord(int y, bool clip)
		{
			if (plot_surface_2d?.YAxis1 == null)
				return double.NaN;

			var phys_point = new Xwt.Point(0.0, (double)y);

			var phys_axis_min = plot_surface_2d.PhysicalYAxis1Cache.PhysicalMin;
			var phys_axis_max = plot_surface_2d.PhysicalYAxis1Cache.PhysicalMax;

			return plot_surface_2d.YAxis1.PhysicalToWorld(phys_point, phys_axis_min, phys_axis_max, clip);
		}

		public int
		GetPhysicalXCoord(double x)
		{
			return GetPhysicalXCoord(x, true);
		}

		public int
		GetPhysicalYCoord(double y)
		{
			return GetPhysicalYCoord(y, true);
		}

		/// <summary>
		/// World to pixel on the bottom axis, truncated toward zero; the surface must have its
		/// bottom axis set.
		/// </summary>
		public int
		GetPhysicalXCoord(double x, bool clip)
		{
			var phys_axis_min = plot_surface_2d.PhysicalXAxis1Cache.PhysicalMin;
			var phys_axis_max = plot_surface_2d.PhysicalXAxis1Cache.PhysicalMax;

			var x_phys = plot_surface_2d.XAxis1.WorldToPhysical(x, phys_axis_min, phys_axis_max, clip);

			return (int)x_phys.X;
		}

		public int
		GetPhysicalYCoord(double y, bool clip)
		{
			var phys_axis_min = plot_surface_2d.PhysicalYAxis1Cache.PhysicalMin;
			var phys_axis_max = plot_surface_2d.PhysicalYAxis1Cache.PhysicalMax;

			var y_phys = plot_surface_2d.YAxis1.WorldToPhysical(y, phys_axis_min, phys_axis_max, clip);

			return (int)y_phys.Y;
		}

		public Gdk.Pixbuf
		GetPixbuf()
		{
			return GetPixbuf(plot_surface_2d.Width, plot_surface_2d.Height);
		}

		public Gdk.Pixbuf
		GetPixbuf(int width, int height)
		{
			return GetBitmap(width, height).ToPixbuf();
		}

		public Gdk.Pixbuf
		GetPixbuf(double xdpi, double ydpi)
		{
			return GetPixbuf(plot_surface_2d.Width, plot_surface_2d.Height, xdpi, ydpi);
		}

		public Gdk.Pixbuf
		GetPixbuf(int width, int height, double xdpi, double ydpi)
		{
			return GetBitmap(width, height, xdpi, ydpi).ToPixbuf();
		}

		/// <summary>
		/// Legend swatch for a spectrum: a 50 × 11 image with a horizontal line at y = 5 across its
		/// full width in the spectrum's color, width and dash. One image per spectrum Id is cached
		/// and redrawn only when color, width or style differ from the cached ones.
		/// </summary>
		public Gdk.Pixbuf
		GetLineStylePixbuf(Spectrum spectrum)
		{
			var does_contain = false;
			var is_dirty     = false;

			LineStylePixbufCacheEntry cache_entry;

			if (line_style_pixbuf_cache_entries.TryGetValue(spectrum.Id, out cache_entry))
			{
				does_contain = true;

				if (!cache_entry.color.Equals(spectrum.Color)) is_dirty = true;

				if (cache_entry.line_width != spectrum.LineWidth) is_dirty = true;
				if (cache_entry.line_style != spectrum.LineStyle) is_dirty = true;
			}

			if (!does_contain || is_dirty)
			{
				var bi = new Xwt.Drawing.ImageBuilder(50, 11);

				var ctx = bi.Context;

				ctx.SetColor(spectrum.Color.ToXwtColor());
				ctx.SetLineWidth(spectrum.LineWidth);
				ctx.SetLineDash(0, Common.DrawingContext.GetDashing(spectrum.LineStyle, spectrum.LineWidth));
				ctx.MoveTo(0, 5);
				ctx.LineTo(50, 5);
				ctx.Stroke();

				var bitmap = bi.ToBitmap(ImageFormat.ARGB32);

				var pixbuf = (Xwt.Toolkit.GetBackend(bitmap) as GtkImage).ToPixbuf(bitmap.Width, bitmap.Height);

				var entry = new LineStylePixbufCacheEntry
				{
					pixbuf      = pixbuf,
					color       = spectrum.Color,
					line_style  = spectrum.LineStyle,
					line_width  = spectrum.LineWidth
				};

				if (does_contain)
					line_style_pixbuf_cache_entries[spectrum.Id] = entry;
				else
					line_style_pixbuf_cache_entries.Add(spectrum.Id, entry);

				return entry.pixbuf;
			}
			else
			{
				return cache_entry.pixbuf;
			}
		}

		/// <summary>
		/// Uncached black sample of a line style at DefaultLineWidth, drawn from x = 5 to x = 45.
		/// </summary>
		public Gdk.Pixbuf
		GetLineStylePixbuf(LineStyle line_style)
		{
			var bi = new Xwt.Drawing.ImageBuilder(50, 11);
			var ctx = bi.Context;

			ctx.SetColor(Common.Color.BLACK.ToXwtColor());
			ctx.SetLineWidth(DefaultLineWidth);
			ctx.SetLineDash(0, Common.DrawingContext.GetDashing(line_style, DefaultLineWidth));
			ctx.MoveTo(5, 5);
			ctx.LineTo(45, 5);
			ctx.Stroke();

			var bitmap = bi.ToBitmap(ImageFormat.ARGB32);

			var pixbuf = (Xwt.Toolkit.GetBackend(bitmap) as GtkImage).ToPixbuf(bitmap.Width, bitmap.Height);

			return pixbuf;
		}

		/// <summary>
		/// Black sample line with the cap drawn at its left end. The angle is atan2(0, 40) in
		/// degrees plus 90, which is 0 + 90 = 90 for this horizontal line.
		/// </summary>
		public Gdk.Pixbuf
		GetLineStylePixbuf(Overlay.CapStyle style)
		{
			var bi = new Xwt.Drawing.ImageBuilder(50, 11);
			var ctx = bi.Context;

			ctx.SetColor(Common.Color.BLACK.ToXwtColor());
			ctx.SetLineWidth(DefaultLineWidth);
			ctx.MoveTo(5, 5);
			ctx.LineTo(45, 5);
			ctx.Stroke();

			var angle = Math.Atan2(0, 40) * 180.0 / Math.PI + 90.0;

			Overlay.LineCap.Draw(ctx, style, 5, 5, angle, DefaultLineWidth);

			var bitmap = bi.ToBitmap(ImageFormat.ARGB32);

			var pixbuf = (Xwt.Toolkit.GetBackend(bitmap) as GtkImage).ToPixbuf(bitmap.Width, bitmap.Height);

			return pixbuf;
		}

		public Common.Bitmap
		GetBitmap()
		{
			return GetBitmap(plot_surface_2d.Width, plot_surface_2d.Height);
		}

		/// <summary>
		/// Renders into a new image: optional background fill, the plot in bounds one pixel smaller
		/// than the image, then only the static overlays, then the legend. Non-static selections
		/// are therefore left out, and an overlay refresh is requested for each of them.
		/// </summary>
		public Common.Bitmap
		GetBitmap(int width, int height, Common.Color background_color)
		{
			using (var bi = new ImageBuilder(width, height))
			{
				var ctx = bi.Context;

				if (background_color != null)
				{
					ctx.Rectangle(0, 0, width, height);
					ctx.SetColor(background_color.ToXwtColor());
					ctx.Fill();
				}

				Draw(ctx, new Xwt.Rectangle(0, 0, bi.Width - 1, bi.Height - 1));
				DrawOverlays(ctx, true);
				DrawLegend(ctx);

				return Common.Bitmap.FromXwtBitmap(bi.ToBitmap(ImageFormat.ARGB32));
			}
		}

		public Common.Bitmap
		GetBitmap(int width, int height)
		{
			return GetBitmap(width, height, this.BackgroundColor);
		}

		public Common.Bitmap
		GetBitmap(double xdpi, double ydpi)
		{
			return GetBitmap(plot_surface_2d.Width, plot_surface_2d.Height, xdpi, ydpi);
		}

		public Common.Bitmap
		GetBitmap(Common.Color background_color)
		{
			return GetBitmap(plot_surface_2d.Width, plot_surface_2d.Height, background_color);
		}

		/// <summary>
		/// Renders at the given pixel size through GetBitmap(width, height).
		/// </summary>
		public Common.Bitmap
		GetBitmap(int width, int height, double xdpi, double ydpi)
		{
			// ReSharper disable once RedundantArgumentDefaultValue
			return GetBitmap(width, height);
		}

		[Obsolete("This API will be removed soon.")]
		public Cairo.Surface
		GetCairoSurface()
		{
			// Creates a Cairo context on the widget window, keeps its target surface and disposes
			// the context.
			var ctx = Gdk.CairoHelper.Create(GtkWidget.Window);
			var surface = ctx.GetTarget();
			ctx.Dispose();

			return surface;
		}

		[Obsolete("This API will be removed soon.")]
		public Cairo.Context
		GetCairoContext()
		{
			// The returned context is newly created on the window's target; the caller owns it.
			var ctx = Gdk.CairoHelper.Create(GtkWidget.Window);
			var new_ctx = new Cairo.Context(ctx.GetTarget());
			ctx.Dispose();

			return new_ctx;
		}

		public void
		Draw(Common.DrawingContext drawing_context, Rectangle bounds)
		{
			Draw(drawing_context.ToXwtContext(), bounds.ToXwtRectangle());
		}

		/// <summary>
		/// Detaches the legend when it would not fit the bounds or is turned off, else attaches it;
		/// the choice stays on the surface after drawing.
		/// </summary>
		public void
		Draw(Xwt.Drawing.Context ctx, Xwt.Rectangle bounds)
		{
			if (EstimatedLegendHeight > bounds.Height || !LegendVisible)
				plot_surface_2d.Legend = null;
			else
				plot_surface_2d.Legend = legend;

			plot_surface_2d.Draw(ctx, bounds);
		}

		public void
		DrawLegend(Xwt.Drawing.Context ctx)
		{
			plot_surface_2d.DrawLegend(ctx);
		}

		public
		void DrawLegend(Common.DrawingContext drawing_context)
		{
			plot_surface_2d.DrawLegend(drawing_context.ToXwtContext());
		}

		public
		void DrawOverlays(Common.DrawingContext drawing_context, bool only_static_overlays)
		{
			DrawOverlays(drawing_context.ToXwtContext(), only_static_overlays);
		}

		/// <summary>
		/// Paints overlays in a fixed order: rubber band, horizontal and vertical selections, data
		/// set selections, crosshair markers, annotations. With only_static_overlays, a selection
		/// that is not static is skipped and an overlay refresh requested instead; otherwise all
		/// are drawn. The lists are iterated under their own locks, which the Markers, Annotations
		/// and DataSetSelections getters do not hold for their callers.
		/// </summary>
		public void
		DrawOverlays(Xwt.Drawing.Context ctx, bool only_static_overlays)
		{
			if (selection != null)
			{
				if ((only_static_overlays && selection.IsStatic) ||
				    (!only_static_overlays))
				{
					selection.Draw(ctx);
				}
				else
				{
					AsyncRefresh(true);
				}
			}

			if (horizontal_selection != null)
			{
				if ((only_static_overlays && horizontal_selection.IsStatic) ||
				    (!only_static_overlays))
				{
					horizontal_selection.Draw(ctx);
				}
				else
				{
					AsyncRefresh(true);
				}
			}

			if (vertical_selection != null)
			{
				if ((only_static_overlays && vertical_selection.IsStatic) ||
				    (!only_static_overlays))
				{
					vertical_selection.Draw(ctx);
				}
				else
				{
					AsyncRefresh(true);
				}
			}

			lock (data_set_selections)
			{
				foreach (var ds_sel in data_set_selections)
					ds_sel.Draw(ctx);
			}

			lock (markers)
			{
				// Each crosshair gets a line across the plot area and one down it at its pixel
				// position, plus a label of its world x and y to two decimals, placed right of the
				// marker inside a 200 × 35 px box reaching 35 px above it.
				if (markers.Count > 0)
				{
					var x0 = PhysicalXMin;
					var x1 = PhysicalXMax;

					var y0 = PhysicalYMax;
					var y1 = PhysicalYMin;

					ctx.Save();

					ctx.SetColor(Common.Color.BLACK.ToXwtColor());

					foreach (var marker in markers)
					{
						var p0 = new Xwt.Point(x0, marker.Y);
						var p1 = new Xwt.Point(x1, marker.Y);

						ctx.MoveTo(p0);
						ctx.LineTo(p1);
						ctx.Stroke();

						p0 = new Xwt.Point(marker.X, y0);
						p1 = new Xwt.Point(marker.X, y1);

						ctx.MoveTo(p0);
						ctx.LineTo(p1);
						ctx.Stroke();

						// Each label is clipped to its own area; the inner Save/Restore pair resets
						// the clip between markers.
						ctx.Save();
						ctx.Rectangle(marker.X + 5, marker.Y - 35, 200, 35);
						ctx.Clip();

						var str = String.Format("x={0}\ny={1}", GetWorldXCoord(marker.X).ToString("f2"),
						                                        GetWorldYCoord(marker.Y).ToString("f2"));

						var font = Xwt.Drawing.Font.FromName("arial").WithSize(10);

						var tl = new Xwt.Drawing.TextLayout
						{
							Font = font,
							Text = str
						};

						ctx.DrawTextLayout(tl, new Xwt.Point(marker.X + 5, marker.Y));
						ctx.Restore();
					}

					ctx.Restore();
				}
			}

			lock (annotations)
			{
				if (annotations.Count > 0)
				{
					foreach (var ann in annotations)
						ann.Draw(ctx);
				}
			}
		}

		/// <summary>
		/// Starts a rubber-band selection unless selections are disabled. Its Changed event
		/// requests an overlay refresh, and an overlay repaint is done right away; a
		/// NullReferenceException during this drops the selection.
		/// </summary>
		public void
		SetSelection(int x, int y, int width, int height)
		{
			if (disable_selections)
				return;

			try
			{
				selection = new RubberBandSelection(this, x, y, width, height);

				selection.Changed += ((o, e) =>
				{
					AsyncRefresh(true);
				} );

				Refresh(true);
			}
			catch (NullReferenceException)
			{
				selection = null;
			}
		}

		/// <summary>
		/// Forces a data set rebuild on the next pass.
		/// </summary>
		public void
		RequestUpdate()
		{
			data_sets_changed = true;
		}

		/// <summary>
		/// Requests a full cache refresh on the next pass; repeated requests before that pass
		/// collapse into one update.
		/// </summary>
		public void
		AsyncRefresh()
		{
			refresh_is_pending = true;
		}

		/// <summary>
		/// Requests an overlay-only update on the next pass; a pending full refresh takes
		/// precedence over it.
		/// </summary>
		public void
		AsyncRefresh(bool only_overlays)
		{
			refresh_overlay_is_pending = true;
		}

		/// <summary>
		/// Starts the processing thread unless the loop is running. It is a background thread, so
		/// it does not keep the process alive.
		/// </summary>
		public void
		StartAutoUpdate()
		{
			if (__thread_running)
				return;

			do_process_changes = new Thread(__DoProcessChanges) { IsBackground = true };

			__thread_running   = true;

			do_process_changes.Start();
		}

		/// <summary>
		/// Asks the loop to stop after its current stage without waiting; ProcessChanges stays
		/// disabled afterwards because the thread object remains set.
		/// </summary>
		public void
		StopAutoUpdate()
		{
			__thread_running = false;
		}

		/// <summary>
		/// Copies another engine's visible, non-preview data sets as background sets for the
		/// top/right axes, grayed, dashed or unchanged by bg_type. The second axes keep their
		/// current range if they had a finite one, else take the other plot's primary ranges. iplot
		/// must be a PlotEngine. Drawables are built only by a data set pass, so data_sets_changed
		/// must be raised separately, for example by RequestUpdate.
		/// </summary>
		public void
		SetBackgroundPlot(IPlotEngine iplot, BackgroundType bg_type)
		{
			var plot = iplot as PlotEngine;

			lock (this)
			{
				var old_axes_initialized = false;

				var old_x_min = 0.0;
				var old_x_max = 0.0;
				var old_y_min = 0.0;
				var old_y_max = 0.0;

				// Only a finite, non-NaN XAxis2 minimum with both second axes present counts as an
				// existing range to keep.
				if (plot_surface_2d.XAxis2 != null && plot_surface_2d.YAxis2 != null &&
				    !double.IsInfinity(plot_surface_2d.XAxis2.WorldMin) && !double.IsNaN(plot_surface_2d.XAxis2.WorldMin))
				{
					old_x_min = plot_surface_2d.XAxis2.WorldMin;
					old_x_max = plot_surface_2d.XAxis2.WorldMax;
					old_y_min = plot_surface_2d.YAxis2.WorldMin;
					old_y_max = plot_surface_2d.YAxis2.WorldMax;

					old_axes_initialized = true;
				}

				__background_data_sets.Clear();

				foreach (var key in plot.DataSets.Keys)
				{
					if (plot.DataSets[key].IsVisible && !plot.DataSets[key].IsPreview)
					{
						// The suffixed Id keeps the copy from being matched by Id with the
						// source's foreground drawable in __ProcessDataSets, while the dictionary
						// key stays the source's key.
						var ds = new DataSet(plot.DataSets[key])
						{
							XLabel = plot.DataSets[key].XLabel,
							YLabel = plot.DataSets[key].YLabel,
							Label = plot.DataSets[key].Label + "*",
							Id = plot.DataSets[key].Id + "%%%background%%%",
							Color = plot.DataSets[key].Color,
							LineStyle = plot.DataSets[key].LineStyle,
							LineWidth = plot.DataSets[key].LineWidth,
							IsVisible = plot.DataSets[key].IsVisible,
							ZOrder = plot.DataSets[key].ZOrder
						};

						switch (bg_type)
						{
							case BackgroundType.Grayscaled:
							{
								ds.Color = ds.Color.ToGrayscale();
							}
							break;

							case BackgroundType.Dashed:
							{
								ds.LineStyle = LineStyle.DASHED;
							}
							break;

							case BackgroundType.Unchanged:
							{
							}
							break;
						}

						ds.IsBackground = true;

						__background_data_sets.Add(key, ds);
					}
				}

				xaxis2.Label = plot.XLabel + "*";
				yaxis2.Label = plot.YLabel + "*";

				if (old_axes_initialized)
				{
					xaxis2.WorldMin = old_x_min;
					xaxis2.WorldMax = old_x_max;
					yaxis2.WorldMin = old_y_min;
					yaxis2.WorldMax = old_y_max;
				}
				else
				{
					xaxis2.WorldMin = plot.xaxis1.WorldMin;
					xaxis2.WorldMax = plot.xaxis1.WorldMax;
					yaxis2.WorldMin = plot.yaxis1.WorldMin;
					yaxis2.WorldMax = plot.yaxis1.WorldMax;
				}

				plot_surface_2d.XAxis2 = new LinearAxis(xaxis2);
				plot_surface_2d.YAxis2 = new LinearAxis(yaxis2);

				xaxis_changed = true;
				yaxis_changed = true;
			}
		}

		/// <summary>
		/// Drops the background sets; their drawables and the second axes go away in later data set
		/// and drawable passes.
		/// </summary>
		public void
		ClearBackgroundPlot()
		{
			lock (this)
			{
				__background_data_sets.Clear();
			}
		}

		/// <summary>
		/// Copies the primary axis ranges onto the second axes and schedules both for the surface.
		/// </summary>
		public void
		SyncAxes()
		{
			lock (this)
			{
				xaxis2.WorldMin = xaxis1.WorldMin;
				xaxis2.WorldMax = xaxis1.WorldMax;
				yaxis2.WorldMin = yaxis1.WorldMin;
				yaxis2.WorldMax = yaxis1.WorldMax;

				xaxis_changed = true;
				yaxis_changed = true;
			}
		}

		/// <summary>
		/// Packs a color into an int as alpha, green, blue, red from high byte to low, each channel
		/// scaled to 0..255 and truncated. Example: opaque red (1, 0, 0, 1) gives 0xFF0000FF, which
		/// as a signed int is -16776961 because the alpha byte sets the sign bit.
		/// </summary>
		public static int
		ToAgbr(Xwt.Drawing.Color color)
		{
			var a = (int)(color.Alpha * 255.0);
			var g = (int)(color.Green * 255.0);
			var b = (int)(color.Blue  * 255.0);
			var r = (int)(color.Red   * 255.0);

			return (a << 24) | (g << 16) | (b << 8) | r;
		}

		#endregion
		#region Properties

		/// <summary>
		/// The getter reads the model axis, which can be ahead of the surface until the next pass.
		/// With lock_axes and a background plot, moving the primary minimum moves the second axis
		/// minimum by the same fraction of its own width: axis1 0..100, axis2 0..50, XMin = 10
		/// gives scale 0.1 and axis2 minimum 5. A NaN scale, as for 0/0, leaves axis2 unchanged.
		/// </summary>
		public double XMin
		{
			get { return xaxis1.WorldMin; }
			set
			{
				lock (this)
				{
					if (__background_data_sets.Count > 0 && lock_axes)
					{
						var delta_x1 = xaxis1.WorldMax - xaxis1.WorldMin;
						var delta_x_diff = value - xaxis1.WorldMin;
						var scale = delta_x_diff / delta_x1;

						if (!double.IsNaN(scale))
						{
							var delta_x2 = xaxis2.WorldMax - xaxis2.WorldMin;
							xaxis2.WorldMin = xaxis2.WorldMin + (delta_x2 * scale);
						}
					}

					xaxis1.WorldMin = value;

					xaxis_changed = true;
				}
			}
		}

		/// <summary>
		/// Upper-bound counterpart of XMin: with axis1 0..100 and axis2 0..50, XMax = 90 gives
		/// scale -0.1 and an axis2 maximum of 45.
		/// </summary>
		public double XMax
		{
			get { return xaxis1.WorldMax; }
			set
			{
				lock (this)
				{
					if (__background_data_sets.Count > 0 && lock_axes)
					{
						var delta_x1 = xaxis1.WorldMax - xaxis1.WorldMin;
						var delta_x_diff = value - xaxis1.WorldMax;
						var scale = delta_x_diff / delta_x1;

						if (!double.IsNaN(scale))
						{
							var delta_x2 = xaxis2.WorldMax - xaxis2.WorldMin;
							xaxis2.WorldMax = xaxis2.WorldMax + (delta_x2 * scale);
						}
					}

					xaxis1.WorldMax = value;

					xaxis_changed = true;
				}
			}
		}

		/// <summary>
		/// Reads and writes yaxis2 instead of yaxis1 when use_second_axes is on and there is no
		/// background plot; the lock_axes move of the second axis works as in XMin.
		/// </summary>
		public double YMin
		{
			get { return (use_second_axes && __background_data_sets.Count == 0) ? yaxis2.WorldMin : yaxis1.WorldMin; }
			set
			{
				lock (this)
				{
					if (__background_data_sets.Count > 0 && lock_axes)
					{
						var delta_y1 = yaxis1.WorldMax - yaxis1.WorldMin;
						var delta_y_diff = value - yaxis1.WorldMin;
						var scale = delta_y_diff / delta_y1;

						if (!double.IsNaN(scale))
						{
							var delta_y2 = yaxis2.WorldMax - yaxis2.WorldMin;
							yaxis2.WorldMin = yaxis2.WorldMin + (delta_y2 * scale);
						}
					}

					if (use_second_axes && __background_data_sets.Count == 0)
						yaxis2.WorldMin = value;
					else
						yaxis1.WorldMin = value;

					yaxis_changed = true;
				}
			}
		}

		/// <summary>
		/// Upper-bound counterpart of YMin, with the same choice of axis.
		/// </summary>
		public double YMax
		{
			get { return (use_second_axes && __background_data_sets.Count == 0) ? yaxis2.WorldMax : yaxis1.WorldMax; }
			set
			{
				lock (this)
				{
					if (__background_data_sets.Count > 0 && lock_axes)
					{
						var delta_y1 = yaxis1.WorldMax - yaxis1.WorldMin;
						var delta_y_diff = value - yaxis1.WorldMax;
						var scale = delta_y_diff / delta_y1;

						if (!double.IsNaN(scale))
						{
							var delta_y2 = yaxis2.WorldMax - yaxis2.WorldMin;
							yaxis2.WorldMax = yaxis2.WorldMax + (delta_y2 * scale);
						}
					}

					if (use_second_axes && __background_data_sets.Count == 0)
						yaxis2.WorldMax = value;
					else
						yaxis1.WorldMax = value;

					yaxis_changed = true;
				}
			}
		}

		/// <summary>
		/// Raw data bounds widened by the SetGlobal methods; ±infinity after construction or Clear
		/// until data has been seen.
		/// </summary>
		public double GlobalXMin { get; private set; }
		public double GlobalXMax { get; private set; }

		public double GlobalYMin { get; private set; }
		public double GlobalYMax { get; private set; }

		/// <summary>
		/// Global x range padded by XExtendFactor of its width on each side; if the padded width is
		/// under MIN_X_RANGE, the minimum is lowered by 0.0005 and the maximum raised by the same.
		/// Example: 0..100 with factor 0.05 gives -5..105; 5..5 with factor 0 gives 4.9995..5.0005.
		/// </summary>
		public double ExtendedGlobalXMin
		{
			get
			{
				var x_min = GlobalXMin - (GlobalXMax - GlobalXMin) * XExtendFactor;

				if (GlobalXMax + (GlobalXMax - GlobalXMin) * XExtendFactor - x_min < MIN_X_RANGE)
					x_min = x_min - 0.0005;

				return x_min;
			}
		}

		public double ExtendedGlobalXMax
		{
			get
			{
				var x_min = GlobalXMin - (GlobalXMax - GlobalXMin) * XExtendFactor;
				var x_max = GlobalXMax + (GlobalXMax - GlobalXMin) * XExtendFactor;

				if (x_max - x_min < MIN_X_RANGE)
					x_max = x_max + 0.0005;

				return x_max;
			}
		}

		/// <summary>
		/// Same for y with YExtendFactor and YMinRange, moving each end by half of YMinRange.
		/// Example with the defaults: 0..10 gives -0.2..10.2; 3..3 gives 2.9995..3.0005.
		/// </summary>
		public double ExtendedGlobalYMin
		{
			get
			{
				var y_min = GlobalYMin - (GlobalYMax - GlobalYMin) * YExtendFactor;

				if (GlobalYMax + (GlobalYMax - GlobalYMin) * YExtendFactor - y_min < YMinRange)
					y_min = y_min - YMinRange / 2.0;

				return y_min;
			}
		}

		public double ExtendedGlobalYMax
		{
			get
			{
				var y_min = GlobalYMin - (GlobalYMax - GlobalYMin) * YExtendFactor;
				var y_max = GlobalYMax + (GlobalYMax - GlobalYMin) * YExtendFactor;

				if (y_max - y_min < YMinRange)
					y_max = y_max + YMinRange / 2.0;

				return y_max;
			}
		}

		/// <summary>
		/// Defaults to 0, so the extended x bounds equal the global ones unless it is set.
		/// </summary>
		public double XExtendFactor { get; set; }

		/// <summary>
		/// Labels follow use_second_axes alone; unlike YMin they do not depend on a background
		/// plot.
		/// </summary>
		public string XLabel
		{
			get { return use_second_axes ? xaxis2.Label : xaxis1.Label; }
			set
			{
				lock (this)
				{
					if (use_second_axes)
						xaxis2.Label = value;
					else
						xaxis1.Label = value;

					xaxis_changed = true;
				}
			}
		}

		public string YLabel
		{
			get { return use_second_axes ? yaxis2.Label : yaxis1.Label; }
			set
			{
				lock (this)
				{
					if (use_second_axes)
						yaxis2.Label = value;
					else
						yaxis1.Label = value;

					yaxis_changed = true;
				}
			}
		}

		/// <summary>
		/// True when there are no foreground data sets; background sets and the surface state do
		/// not count.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				lock (this)
				{
					return !__data_sets.Any();
				}
			}
		}

		/// <summary>
		/// True when all four view bounds are finite.
		/// </summary>
		public bool IsValid
		{
			get
			{
				lock (this)
				{
					return !double.IsNaN(XMin) && !double.IsNaN(XMax) && !double.IsNaN(YMin) && !double.IsNaN(YMax) &&
						!double.IsInfinity(XMin) && !double.IsInfinity(XMax) && !double.IsInfinity(YMin) && !double.IsInfinity(YMax);
				}
			}
		}

		/// <summary>
		/// Pixel extent of the plot area, taken from the surface's physical axis caches.
		/// </summary>
		public double PhysicalXMin { get { return plot_surface_2d.PhysicalXAxis1Cache.PhysicalMin.X; } }
		public double PhysicalXMax { get { return plot_surface_2d.PhysicalXAxis1Cache.PhysicalMax.X; } }

		public double PhysicalYMin { get { return plot_surface_2d.PhysicalYAxis1Cache.PhysicalMin.Y; } }
		public double PhysicalYMax { get { return plot_surface_2d.PhysicalYAxis1Cache.PhysicalMax.Y; } }

		/// <summary>
		/// Setters are ignored while selections are disabled.
		/// </summary>
		public RubberBandSelection Selection
		{
			get { return selection; }
			set
			{
				if (!disable_selections)
					this.selection = value;
			}
		}

		public HorizontalSelection HSelection
		{
			get { return horizontal_selection; }
			set
			{
				if (!disable_selections)
					horizontal_selection = value;
			}
		}

		public VerticalSelection VSelection
		{
			get { return vertical_selection; }
			set
			{
				if (!disable_selections)
					vertical_selection = value;
			}
		}

		/// <summary>
		/// Returns the live list; the lock covers only the return, so a caller changing it while
		/// the plot may draw should take lock(Markers) itself.
		/// </summary>
		public List<CrossHair> Markers
		{
			get
			{
				lock (markers)
				{
					return markers;
				}
			}
		}

		public List<Annotation> Annotations
		{
			get
			{
				lock (annotations)
				{
					return annotations;
				}
			}
		}

		public List<DataSetSelection> DataSetSelections
		{
			get
			{
				lock (data_set_selections)
				{
					return data_set_selections;
				}
			}
		}

		public Rectangle Bounds
		{
			get
			{
				return new Rectangle(0, 0, plot_surface_2d.Width, plot_surface_2d.Height);
			}
		}

		public Common.Color BackgroundColor
		{
			get { return plot_surface_2d.BackgroundColor; }
			set { plot_surface_2d.BackgroundColor = value; }
		}

		public Common.Color PlotBackColor
		{
			set { plot_surface_2d.PlotBackColor = value.ToXwtColor(); }
		}

		public string Title
		{
			get { return plot_surface_2d.Title; }
			set { plot_surface_2d.Title = value; }
		}

		/// <summary>
		/// The getter returns the live dictionary; the setter adopts the given dictionary itself
		/// and marks data sets changed.
		/// </summary>
		public Dictionary<string, DataSet> DataSets
		{
			get
			{
				lock (this)
				{
					return __data_sets;
				}
			}

			set
			{
				lock (this)
				{
					__data_sets = value;
					data_sets_changed = true;
				}
			}
		}

		public Gtk.Widget GtkWidget
		{
			get { return plot_surface_2d;}
		}

		/// <summary>
		/// Switches the widget cursor between move (Fleur) and crosshair (Tcross); the widget must
		/// have a window when this is set.
		/// </summary>
		public bool IsDragging
		{
			get { return is_dragging; }

			set
			{
				is_dragging = value;

				if (is_dragging)
				{
					GtkWidget.Window.Cursor = new global::Gdk.Cursor(global::Gdk.Display.Default, global::Gdk.CursorType.Fleur);
				}
				else
				{
					GtkWidget.Window.Cursor = new global::Gdk.Cursor(global::Gdk.Display.Default, global::Gdk.CursorType.Tcross);
				}
			}
		}

		/// <summary>
		/// Turning selections off also discards the current rubber-band, horizontal and vertical
		/// selections.
		/// </summary>
		public bool DisableSelections
		{
			get { return disable_selections; }

			set
			{
				disable_selections = value;

				if (value)
				{
					selection      = null;
					vertical_selection = null;
					horizontal_selection = null;
				}
			}
		}

		/// <summary>
		/// 0 when there is no legend, as for Preview engines.
		/// </summary>
		public double EstimatedLegendHeight
		{
			get { return legend == null ? 0.0 : plot_surface_2d.EstimatedLegendHeight(legend.Font); }
		}

		public int Width { get { return plot_surface_2d.Width; } }
		public int Height { get { return plot_surface_2d.Height; } }

		/// <summary>
		/// Attaches or detaches the legend at once and requests a full refresh only when the value
		/// changed.
		/// </summary>
		public bool LegendVisible
		{
			get
			{
				return legend_visible;
			}

			set
			{
				var changed = (value != legend_visible);

				if (value)
					plot_surface_2d.Legend = legend;
				else
					plot_surface_2d.Legend = null;

				legend_visible = value;

				if (changed)
					refresh_is_pending = true;

				plot_surface_2d.CheckLegendSize();
			}
		}

		/// <summary>
		/// Only stored for callers; the engine itself does not read it.
		/// </summary>
		public int PlotTypeId
		{
			get { return plot_type_id; }
			set { plot_type_id = value; }
		}

		/// <summary>
		/// With a background plot, makes the bound setters move the second axes proportionally.
		/// </summary>
		public bool LockAxes
		{
			get { return lock_axes; }
			set { lock_axes = value; }
		}

		/// <summary>
		/// Drawables are placed by it only when added, so changing it affects only drawables added
		/// later; the label and y-range properties follow it at once.
		/// </summary>
		public bool UseSecondAxes
		{
			get { return use_second_axes; }
			set { use_second_axes = value; }
		}

		public Gdk.Pixbuf Thumbnail
		{
			get
			{
				lock (this) { return __thumbnail_pixbuf; }
			}
		}

		/// <summary>
		/// On change, schedules the x axes and raises XAxesReversed on the calling thread;
		/// GetXMinMax and the thumbnail also follow the flag.
		/// </summary>
		public bool ReverseXAxes
		{
			get { return reverse_x_axes; }

			set
			{
				if (reverse_x_axes != value)
				{
					reverse_x_axes = value;
					xaxis_changed  = true;

					if (XAxesReversed != null) XAxesReversed(this, EventArgs.Empty);
				}
			}
		}

		public bool HasBackgroundPlot { get { return __background_data_sets != null && __background_data_sets.Count > 0; } }

		#endregion
	}
}
