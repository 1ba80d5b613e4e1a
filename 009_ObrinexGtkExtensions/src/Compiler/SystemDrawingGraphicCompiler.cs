/*
 * Carries out generic drawing commands on a System.Drawing Graphics, so it runs only on Windows.
 * Transform, clip and save/restore calls act on Context at once. Shape calls only append figures
 * to the current GraphicsPath, which NewPath must create first. Stroke and Fill then paint that
 * path with the Pen and Brush last set by SetStroke and SetFill. SaveContext and RestoreContext
 * share a stack of GraphicsState and must be paired.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.Versioning;

namespace Obrinex.GtkExtensions.Compiler
{
	[SupportedOSPlatform("windows")]
	public class SystemDrawingGraphicCompiler : GenericGraphicCompiler
	{
		public readonly static double DPI = 100;

		public System.Drawing.Graphics Context { get; set; }
		/// <summary>
		/// Popped in last-in, first-out order. A RestoreContext with no matching SaveContext throws
		/// from Pop on the empty stack.
		/// </summary>
		Stack<GraphicsState> GraphicsStates { get; set; }

		Pen Pen { get; set; }
		Brush Brush { get; set; }
		GraphicsPath Path { get; set; }
		/// <summary>
		/// Built once for the type from a 1x1 bitmap, so text can be measured without a drawing
		/// target. Every MeasureGraphicsText call shares it.
		/// </summary>
		static readonly Graphics MeasureContext = Graphics.FromImage(Image.FromHbitmap(new Bitmap(1, 1).GetHbitmap()));

		/// <summary>
		/// Static with the MeasureTextDelegate signature, so it works without an instance. The size
		/// is read as pixels and only bold or regular is applied, so underline does not affect the
		/// measure.
		/// </summary>
		public static GraphicsSize MeasureGraphicsText(GraphicsText text)
		{

			System.Drawing.FontStyle style = text.Font.FontWeight == GraphicsFontWeights.Bold ? FontStyle.Bold : FontStyle.Regular;
			System.Drawing.Font FF = new System.Drawing.Font(text.Font.FontName, (float) text.Font.FontSize, style, GraphicsUnit.Pixel);
			SizeF measures = MeasureContext.MeasureString(text.Text, FF);
			return new GraphicsSize(measures.Width, measures.Height);

		}
		

		public SystemDrawingGraphicCompiler(System.Drawing.Graphics context)
		{
			// The value PeekAlpha returns later scales the alpha of every color this class builds.
			StackAlpha = new Stack<double>();
			Context = context;
			GraphicsStates = new Stack<GraphicsState>();
			ReferenceDpi = DPI;
		}

		public override void Dispose()
		{
			// Disposes the Graphics passed to the constructor, so the caller must not draw on it
			// afterwards.
			Context.Dispose();
		}

		public override void SetTranslateTransform(GraphicsTranslate translate)
		{
			// System.Drawing prepends transforms by default, so the offset applies in the current,
			// already transformed coordinates. The same holds for rotate and scale.
			Context.TranslateTransform((float) translate.XOffset, (float) translate.YOffset);
		}


		public override void SetRotateTransform(GraphicsRotate rotate)
		{
			Context.RotateTransform((float) rotate.AngleDegree);
		}


		public override void SetScaleTransform(GraphicsScale scale)
		{
			Context.ScaleTransform((float) scale.XScale, (float) scale.YScale);
		}

		public override void Clip()
		{
			// Assigning Clip replaces the earlier clip instead of intersecting it. A
			// RestoreContext after a matching SaveContext brings the earlier clip back.
			Context.Clip = new Region(Path);
		}

		public override void SaveContext()
		{
			GraphicsStates.Push(Context.Save());
		}

		public override void RestoreContext()
		{
			Context.Restore(GraphicsStates.Pop());
		}



		public override void SetStroke(GraphicsPen pen)
		{
			// Components are fractions from 0 to 1, truncated to bytes. For example, R = 0.5 gives
			// 127, and A = 1 with PeekAlpha 0.5 also gives alpha 127.
			byte R = (byte) (pen.Color.R * 255);
			byte G = (byte) (pen.Color.G * 255);
			byte B = (byte) (pen.Color.B * 255);
			System.Drawing.Color color = System.Drawing.Color.FromArgb((byte) (pen.Color.A * 255 * PeekAlpha()), R, G, B);
			Pen = new Pen(color);
			Pen.Width = (float) pen.LineWidth;



		}

		public override void SetFill(GraphicsBrush brush)
		{
			// Any other brush type, or null, leaves the previous Brush in place.
			if (brush is GraphicsSolidColorBrush)
			{
				GraphicsSolidColorBrush br = brush as GraphicsSolidColorBrush;
				byte R = (byte) (br.Color.R * 255);
				byte G = (byte) (br.Color.G * 255);
				byte B = (byte) (br.Color.B * 255);
				System.Drawing.Color color = System.Drawing.Color.FromArgb((byte) (br.Color.A * 255 * PeekAlpha()), R, G, B);
				Brush = new System.Drawing.SolidBrush(color);

			}
			else if (brush is GraphicsLinearGradientenBrush)
			{

				GraphicsLinearGradientenBrush br = brush as GraphicsLinearGradientenBrush;
				// The gradient runs diagonally from the box's top-left to its bottom-right corner,
				// truncated to whole pixels. X 10.7, Y 0, Width 100 and Height 50 give (10,0) to
				// (110,50). Only the stop colors are read here.
				System.Drawing.Point p1 = new System.Drawing.Point((int) br.BoundingBox.X, (int) br.BoundingBox.Y);
				System.Drawing.Point p2 = new System.Drawing.Point((int) (br.BoundingBox.X + br.BoundingBox.Width), (int) (br.BoundingBox.Y + br.BoundingBox.Height));

				byte R1 = (byte) (br.ColorStop1.Color.R * 255);
				byte G1 = (byte) (br.ColorStop1.Color.G * 255);
				byte B1 = (byte) (br.ColorStop1.Color.B * 255);

				System.Drawing.Color color1 = System.Drawing.Color.FromArgb((byte) (br.ColorStop1.Color.A * 255 * PeekAlpha()), R1, G1, B1);

				byte R2 = (byte) (br.ColorStop2.Color.R * 255);
				byte G2 = (byte) (br.ColorStop2.Color.G * 255);
				byte B2 = (byte) (br.ColorStop2.Color.B * 255);

				System.Drawing.Color color2 = System.Drawing.Color.FromArgb((byte) (br.ColorStop2.Color.A * 255 * PeekAlpha()), R2, G2, B2);

				System.Drawing.Drawing2D.LinearGradientBrush linearGradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(p1, p2, color1, color2);

				Brush = linearGradientBrush;

			}
			else if (brush is GraphicsRadialGradientenBrush)
			{
				GraphicsRadialGradientenBrush br = brush as GraphicsRadialGradientenBrush;

				// Works in a square whose half-side is the larger half-extent. raduis is that
				// square's half-diagonal, size·√2, so ratio is about 0.707.
				double size = br.BoundingBox.Width > br.BoundingBox.Height ? br.BoundingBox.Width / 2 : br.BoundingBox.Height / 2;
				double raduis = Math.Pow(2 * size * size, 0.5);
				double ratio = size / raduis;

				double center_x = br.BoundingBox.X +
								  br.BoundingBox.Width / 2;
				double center_y = br.BoundingBox.Y +
								  br.BoundingBox.Height / 2;

				// Width 200 and Height 100 give size 100, raduis ≈ 141.4 and scales 1 and 0.5. The
				// result is an ellipse of about 283 by 141 that still reaches the box corners.
				double scale_x = br.BoundingBox.Width / 2 / size;
				double scale_y = br.BoundingBox.Height / 2 / size;

				byte R1 = (byte) (br.ColorStop1.Color.R * 255);
				byte G1 = (byte) (br.ColorStop1.Color.G * 255);
				byte B1 = (byte) (br.ColorStop1.Color.B * 255);

				System.Drawing.Color color1 = System.Drawing.Color.FromArgb((byte) (br.ColorStop1.Color.A * 255 * PeekAlpha()), R1, G1, B1);

				byte R2 = (byte) (br.ColorStop2.Color.R * 255);
				byte G2 = (byte) (br.ColorStop2.Color.G * 255);
				byte B2 = (byte) (br.ColorStop2.Color.B * 255);

				System.Drawing.Color color2 = System.Drawing.Color.FromArgb((byte) (br.ColorStop2.Color.A * 255 * PeekAlpha()), R2, G2, B2);

				GraphicsPath path_blend = new GraphicsPath();
				path_blend.AddEllipse(
					(float) -raduis,
					(int) -raduis,
					(int) (2 * raduis),
					(int) (2 * raduis));

				PathGradientBrush pbrush = new PathGradientBrush(path_blend);
				pbrush.CenterColor = color1;
				pbrush.SurroundColors = new System.Drawing.Color[] { color2 };

				// Blend positions count from the ellipse edge (0) to the center (1). Multiplying
				// by ratio maps a stop offset, where 1 is the box edge, onto the ellipse;
				// subtracting from 1 makes it edge-based. Offsets 1 and 0 give 0.293 and 1.
				double offset1 = 1 - br.ColorStop2.Offset * ratio;
				double offset2_1 = 1 - br.ColorStop1.Offset * ratio;

				Blend bb = new Blend();

				// Factor 0 is the surround color and 1 the center color. ColorStop2's color holds
				// out to offset1, then blends up to offset2_1. Positions must rise, so
				// ColorStop1.Offset must not exceed ColorStop2.Offset.
				bb.Factors = new float[] { 0f, 0f, 1f, 1f };
				bb.Positions = new float[] { 0, (float) offset1, (float) offset2_1, 1.0f };
				pbrush.Blend = bb;
				// Both calls prepend, so the ellipse is scaled about the origin first and then
				// moved to the center. Swapping them would scale the center offset as well.
				pbrush.TranslateTransform((float) center_x, (float) center_y);
				pbrush.ScaleTransform((float) scale_x, (float) scale_y);
				Brush = pbrush;
			}
		}

		public override void DrawText(GraphicsText text)
		{
			PointF pos = new PointF();
			pos.X = (float) text.Position.X;
			pos.Y = (float) text.Position.Y;

			System.Drawing.FontStyle style = text.Font.FontWeight == GraphicsFontWeights.Bold ? FontStyle.Bold : FontStyle.Regular;
			if (text.UnderLine)
			{
				style |= FontStyle.Underline;
			}

			System.Drawing.Font FF = new System.Drawing.Font(text.Font.FontName, (float) text.Font.FontSize, style, GraphicsUnit.Pixel);

			// Replaces Brush, so a later Fill without a new SetFill paints with the text's brush.
			SetFill(text.Brush);

			CutText(text);
			Context.DrawString(text.Text, FF, Brush, pos);
		}

		public override GraphicsSize MeasureText(GraphicsText text)
		{
			return MeasureGraphicsText(text);
		}


		public override void DrawImage(GraphicsImage image)
		{
			Context.DrawImage(image.Bitmap.ToSystemDrawingBitmap(), new RectangleF((float) image.Coordinates.X, (float) image.Coordinates.Y, (float) image.Coordinates.Width, (float) image.Coordinates.Height));
		}

		public override void NewPath()
		{
			// Every shape method appends to this path, so it must run first.
			Path = new GraphicsPath();
		}

		public override void ClosePath()
		{
			// Joins the figure's last point back to its start. The next shape begins a new figure.
			Path.CloseFigure();
		}


		public override void DrawLine(GraphicsShapeLine line)
		{
			// Within an open figure, each new segment is connected to the previous end point.
			Path.AddLine((float) line.XStart, (float) line.YStart, (float) line.XEnd, (float) line.YEnd);
		}

		public override void DrawRectangle(GraphicsShapeRectangle graphics_shape_rectangle)
		{

			RectangleF rect = new RectangleF((float) graphics_shape_rectangle.Coordinates.X, (float) graphics_shape_rectangle.Coordinates.Y, (float) graphics_shape_rectangle.Coordinates.Width, (float) graphics_shape_rectangle.Coordinates.Height);
			Path.AddRectangle(rect);
		}

		public override void DrawCircle(GraphicsShapeCircle circle)
		{

			// Bounding square around the center: X 50, Y 50 and Radius 10 give (40, 40, 20, 20).
			RectangleF rect = new RectangleF((float) (circle.X - circle.Radius), (float) (circle.Y - circle.Radius), (float) (2 * circle.Radius), (float) (2 * circle.Radius));
			Path.AddArc(rect, 0, 360);

		}

		public override void DrawArc(GraphicsShapeArc arc)
		{
			// Angles run clockwise from the positive x-axis. Start 30 and end 90 give a sweep of
			// 60, and an end below the start gives a negative sweep.
			RectangleF rect = new RectangleF((float) (arc.Position.X - arc.Radius), (float) (arc.Position.Y - arc.Radius), (float) (2 * arc.Radius), (float) (2 * arc.Radius));
			// The second AddArc argument is a sweep angle: the way from the start to the end angle.
			Path.AddArc(rect, (float) arc.StartArcInDegree, (float) (arc.EndArcInDegree - arc.StartArcInDegree));
		}




		public override void DrawPolygone(GraphicsShapePolygone polygon)
		{

			PointF[] points = new PointF[polygon.Points.Length];
			for (int x = 0; x < points.Length; ++x)
			{
				points[x] = new PointF((float) polygon.Points[x].X, (float) polygon.Points[x].Y);
			}
			Path.AddPolygon(points);
		}


		public override void Stroke()
		{
			// Path is kept after drawing, so a Fill can follow on the same shapes.
			Context.DrawPath(Pen, Path);
		}

		public override void StrokePreserve()
		{
			Context.DrawPath(Pen, Path);
		}



		public override void Fill()
		{
			// FillPath treats open figures as closed.
			Context.FillPath(Brush, Path);

		}

		public override void FillPreserve()
		{
			Context.FillPath(Brush, Path);
		}

	}
}
