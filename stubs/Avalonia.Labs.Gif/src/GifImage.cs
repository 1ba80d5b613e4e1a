// Stand-in for Avalonia.Labs.Gif.GifImage (Avalonia.Labs.Gif is not served): a control that shows
// an animated GIF, looping for ever. The frames are decoded with SkiaSharp's SKCodec and shown one
// after the other by a dispatcher timer, each for its own frame duration.
using System;
using System.Collections.Generic;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using SkiaSharp;

namespace Avalonia.Labs.Gif
{
	public class GifImage : Control
	{
		/// <summary>
		/// Defines the <see cref="Source"/> property.
		/// </summary>
		public static readonly StyledProperty<Uri> SourceProperty =
			AvaloniaProperty.Register<GifImage, Uri> (nameof (Source));

		/// <summary>
		/// Defines the <see cref="Stretch"/> property.
		/// </summary>
		public static readonly StyledProperty<Stretch> StretchProperty =
			AvaloniaProperty.Register<GifImage, Stretch> (nameof (Stretch), Stretch.Uniform);

		/// <summary>
		/// Defines the <see cref="StretchDirection"/> property.
		/// </summary>
		public static readonly StyledProperty<StretchDirection> StretchDirectionProperty =
			AvaloniaProperty.Register<GifImage, StretchDirection> (nameof (StretchDirection), StretchDirection.Both);

		readonly List<(Bitmap Image, TimeSpan Duration)> frames = new List<(Bitmap, TimeSpan)> ();
		readonly DispatcherTimer timer = new DispatcherTimer ();
		int current_frame;

		static GifImage ()
		{
			AffectsRender<GifImage> (StretchProperty, StretchDirectionProperty);
			AffectsMeasure<GifImage> (StretchProperty, StretchDirectionProperty);
		}

		public GifImage ()
		{
			timer.Tick += (_, _) => ShowFrame (current_frame + 1);
		}

		/// <summary>
		/// The GIF to show, an avares:// or file URI.
		/// </summary>
		public Uri Source {
			get => GetValue (SourceProperty);
			set => SetValue (SourceProperty, value);
		}

		public Stretch Stretch {
			get => GetValue (StretchProperty);
			set => SetValue (StretchProperty, value);
		}

		public StretchDirection StretchDirection {
			get => GetValue (StretchDirectionProperty);
			set => SetValue (StretchDirectionProperty, value);
		}

		protected override void OnPropertyChanged (AvaloniaPropertyChangedEventArgs change)
		{
			base.OnPropertyChanged (change);

			if (change.Property == SourceProperty)
				Load (change.GetNewValue<Uri> ());
		}

		protected override void OnAttachedToVisualTree (VisualTreeAttachmentEventArgs e)
		{
			base.OnAttachedToVisualTree (e);
			ShowFrame (current_frame);
		}

		protected override void OnDetachedFromVisualTree (VisualTreeAttachmentEventArgs e)
		{
			timer.Stop ();
			base.OnDetachedFromVisualTree (e);
		}

		/// <summary>
		/// Decodes every frame of the GIF into a full-size bitmap. A frame that only updates part of
		/// the picture is drawn over a copy of the frame it depends on.
		/// </summary>
		void Load (Uri uri)
		{
			timer.Stop ();
			foreach (var frame in frames)
				frame.Image.Dispose ();
			frames.Clear ();
			current_frame = 0;

			if (uri != null) {
				using var stream = uri.IsAbsoluteUri && uri.IsFile ? System.IO.File.OpenRead (uri.LocalPath) : AssetLoader.Open (uri);
				using var data = SKData.Create (stream);
				using var codec = SKCodec.Create (data) ?? throw new ArgumentException ($"Cannot decode GIF '{uri}'.");

				var info = new SKImageInfo (codec.Info.Width, codec.Info.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
				var frame_infos = codec.FrameInfo;
				var decoded = new List<SKBitmap> ();

				for (int i = 0; i < Math.Max (1, codec.FrameCount); i++) {
					var bitmap = new SKBitmap (info);
					int required = i < frame_infos.Length ? frame_infos[i].RequiredFrame : -1;
					if (required >= 0)
						decoded[required].CopyTo (bitmap);
					else
						bitmap.Erase (SKColors.Transparent);

					codec.GetPixels (info, bitmap.GetPixels (), new SKCodecOptions (i, required));
					decoded.Add (bitmap);

					// Browsers show frames of 10 ms or less for 100 ms; so does this control.
					int duration = i < frame_infos.Length ? frame_infos[i].Duration : 0;
					var image = new Bitmap (PixelFormat.Bgra8888, AlphaFormat.Premul, bitmap.GetPixels (),
					                        new PixelSize (info.Width, info.Height), new Vector (96, 96), bitmap.RowBytes);
					frames.Add ((image, TimeSpan.FromMilliseconds (duration <= 10 ? 100 : duration)));
				}

				foreach (var bitmap in decoded)
					bitmap.Dispose ();
			}

			InvalidateMeasure ();
			ShowFrame (0);
		}

		void ShowFrame (int index)
		{
			timer.Stop ();
			if (frames.Count == 0)
				return;

			current_frame = index % frames.Count;
			InvalidateVisual ();

			if (frames.Count > 1 && VisualRoot != null) {
				timer.Interval = frames[current_frame].Duration;
				timer.Start ();
			}
		}

		protected override Size MeasureOverride (Size availableSize)
		{
			return frames.Count == 0 ? default : Stretch.CalculateSize (availableSize, frames[0].Image.Size, StretchDirection);
		}

		protected override Size ArrangeOverride (Size finalSize)
		{
			return frames.Count == 0 ? default : Stretch.CalculateSize (finalSize, frames[0].Image.Size);
		}

		public override void Render (DrawingContext context)
		{
			if (frames.Count == 0 || Bounds.Width <= 0 || Bounds.Height <= 0)
				return;

			// Placed as Avalonia's Image control places its bitmap.
			var image = frames[current_frame].Image;
			var view_port = new Rect (Bounds.Size);
			var scale = Stretch.CalculateScaling (Bounds.Size, image.Size, StretchDirection);
			var dest_rect = view_port.CenterRect (new Rect (image.Size * scale)).Intersect (view_port);
			var source_rect = new Rect (image.Size).CenterRect (new Rect (dest_rect.Size / scale));

			context.DrawImage (image, source_rect, dest_rect);
		}
	}
}
