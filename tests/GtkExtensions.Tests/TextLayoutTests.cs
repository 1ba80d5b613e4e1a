using System.Collections.Generic;
using Obrinex.GtkExtensions.Compiler;

namespace GtkExtensions.Tests
{
	/// <summary>
	/// Text cutting and paragraph wrapping of GenericGraphicCompiler, measured by a compiler
	/// whose characters are all 10 wide and 10 high.
	/// </summary>
	public class TextLayoutTests
	{
		class FixedWidthCompiler : GenericGraphicCompiler
		{
			public readonly List<(string text, double x, double y)> Drawn = new List<(string, double, double)>();

			public FixedWidthCompiler() { StackAlpha = new Stack<double>(); }
			public override GraphicsSize MeasureText(GraphicsText text) => new GraphicsSize(10 * text.Text.Length, 10);
			public override void DrawText(GraphicsText text)
			{
				// as the Cairo and System.Drawing compilers do
				CutText(text);
				Drawn.Add((text.Text, text.Position.X, text.Position.Y));
			}
			public override void Dispose() { }
			public override void SetTranslateTransform(GraphicsTranslate translate) { }
			public override void SetRotateTransform(GraphicsRotate rotate) { }
			public override void SetScaleTransform(GraphicsScale scale) { }
			public override void Clip() { }
			public override void SaveContext() { }
			public override void RestoreContext() { }
			public override void SetStroke(GraphicsPen pen) { }
			public override void SetFill(GraphicsBrush brush) { }
			public override void DrawImage(GraphicsImage image) { }
			public override void NewPath() { }
			public override void ClosePath() { }
			public override void DrawLine(GraphicsShapeLine line) { }
			public override void DrawRectangle(GraphicsShapeRectangle rectangle) { }
			public override void DrawCircle(GraphicsShapeCircle circle) { }
			public override void DrawPolygone(GraphicsShapePolygone polygon) { }
			public override void DrawArc(GraphicsShapeArc arc) { }
			public override void Stroke() { }
			public override void StrokePreserve() { }
			public override void Fill() { }
			public override void FillPreserve() { }
		}

		[Theory]
		[InlineData(-1, "abcdefghij")]  // a negative width never cuts
		[InlineData(100, "abcdefghij")] // fits exactly
		[InlineData(55, "ab...")]       // cut one character at a time until text + "..." fits
		[InlineData(5, "")]             // not even one character and "..." fit
		public void TextIsCutToMaxWidth(double max_width, string expected)
		{
			var compiler = new FixedWidthCompiler();
			compiler.DrawText(new GraphicsText { Text = "abcdefghij", MaxWidth = max_width });
			Assert.Equal(expected, compiler.Drawn[0].text);
		}

		[Fact]
		public void ParagraphWrapsWordsAndDropsLinesBeyondHeight()
		{
			var compiler = new FixedWidthCompiler();
			// line space 1.2 * 10 = 12; height 40 holds 3 lines
			var paragraph = new GraphicsTextParagraph { Text = "aaa bbb\tcccc dddddddddddd  ee", Coordinates = new GraphicsRectangle(5, 3, 100, 40) };
			compiler.DrawTextParagraph(paragraph);

			Assert.Equal(new[] {
				("aaa bbb ", 5.0, 3.0),      // "cccc" would pass the width of 100
				("cccc ", 5.0, 15.0),        // a word wider than the box gets a line of its own ...
				("ddddddd...", 5.0, 27.0),   // ... and is cut; "ee " would be a fourth line
			}, compiler.Drawn);

			compiler.Drawn.Clear();
			paragraph.Coordinates.Height = 46; // 3 lines of 12 and a text height of 10
			compiler.DrawTextParagraph(paragraph);
			Assert.Equal(("ee ", 5.0, 39.0), compiler.Drawn[3]);

			compiler.Drawn.Clear();
			paragraph.Coordinates.Height = 20; // one line: no line is drawn below the box
			compiler.DrawTextParagraph(paragraph);
			Assert.Equal(new[] { ("aaa bbb ", 5.0, 3.0) }, compiler.Drawn);
		}
	}
}
