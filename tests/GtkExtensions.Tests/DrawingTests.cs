using System;
using System.Collections.Generic;
using Cairo;
using Obrinex.GtkExtensions.Compiler;

namespace GtkExtensions.Tests
{
	public class DrawingTests
	{
		static ImageSurface Render(GraphicsObject tree, int width = 200, int height = 100)
		{
			Gui.Init();
			var surface = new ImageSurface(Format.Argb32, width, height);
			var context = new Context(surface);
			context.SetSourceRGB(1, 1, 1);
			context.Paint();
			var compiler = new CairoGraphicCompiler(context);
			new GraphicsCompiler(tree, compiler).TraverseVisualTree();
			surface.Flush();
			return surface;
		}

		// (r, g, b) in 0..255 of one pixel of an Argb32 surface
		static (int r, int g, int b) Pixel(ImageSurface surface, int x, int y)
		{
			byte[] data = surface.Data;
			int i = y * surface.Stride + x * 4;
			return (data[i + 2], data[i + 1], data[i]);
		}

		static bool IsRed((int r, int g, int b) p) => p.r > 200 && p.g < 60 && p.b < 60;

		[Fact]
		public void GroupWithTransformationClipAndTextGivesExpectedPixels()
		{
			var group = new GraphicsGroup();
			group.TransformGroup.Add(new GraphicsTranslate(20, 10));
			// the clip cuts the red rectangle (0..100 x 0..60) at x = 60
			group.ClipRegion = new GraphicsShapeRectangle(0, 0, 60, 80);
			group.Children.Add(new GraphicsShapeRectangle(0, 0, 100, 60) { Brush = new GraphicsSolidColorBrush(GraphicsColors.Red) });
			group.Children.Add(new GraphicsShapeLine(0, 70, 50, 70) { Pen = new GraphicsPen(GraphicsColors.Blue, 4) });
			var text = new GraphicsGroup();
			text.Children.Add(new GraphicsText { Text = "Hello", Position = new GraphicsPoint(120, 20), Font = new GraphicsFont { FontSize = 20 } });

			var root = new GraphicsGroup();
			root.Children.Add(group);
			root.Children.Add(text);
			using var surface = Render(root);

			Assert.True(IsRed(Pixel(surface, 21, 11)));           // rectangle moved by (20, 10)
			Assert.True(IsRed(Pixel(surface, 78, 68)));
			Assert.Equal((255, 255, 255), Pixel(surface, 10, 5)); // left of the translated rectangle
			Assert.Equal((255, 255, 255), Pixel(surface, 90, 40)); // cut off by the clip
			var line = Pixel(surface, 40, 80);
			Assert.True(line.b > 200 && line.r < 60);
			// the text is drawn with the default black brush right of the clipped group
			int dark = 0;
			for (int x = 120; x < 200; x++)
				for (int y = 20; y < 50; y++)
					if (Pixel(surface, x, y).r < 100)
						dark++;
			Assert.True(dark > 30, $"{dark} dark text pixels");
		}

		[Fact]
		public void TextWithAmpersandAndAngleBracketsIsDrawn()
		{
			// label fields hold names such as "Smith & Sons"; the text is laid out as Pango markup
			var root = new GraphicsGroup();
			root.Children.Add(new GraphicsText { Text = "A & <B>", Position = new GraphicsPoint(10, 20), Font = new GraphicsFont { FontSize = 20 } });
			using var surface = Render(root);

			int dark = 0;
			for (int x = 10; x < 120; x++)
				for (int y = 20; y < 50; y++)
					if (Pixel(surface, x, y).r < 100)
						dark++;
			Assert.True(dark > 30, $"{dark} dark text pixels");
		}

		[Theory]
		[InlineData(true, 50)]   // translate, then scale: the offset is not scaled
		[InlineData(false, 100)] // scale, then translate: the offset is scaled
		public void TransformationsApplyInListOrder(bool translate_first, int expected_left)
		{
			var group = new GraphicsGroup();
			var translate = new GraphicsTranslate(50, 0);
			var scale = new GraphicsScale(2, 2);
			group.TransformGroup.AddRange(translate_first ? new GraphicsTransformation[] { translate, scale } : new GraphicsTransformation[] { scale, translate });
			group.Children.Add(new GraphicsShapeRectangle(0, 0, 10, 10) { Brush = new GraphicsSolidColorBrush(GraphicsColors.Red) });
			using var surface = Render(group);

			Assert.False(IsRed(Pixel(surface, expected_left - 1, 5)));
			Assert.True(IsRed(Pixel(surface, expected_left, 5)));
			Assert.True(IsRed(Pixel(surface, expected_left + 19, 19)));
			Assert.False(IsRed(Pixel(surface, expected_left + 20, 5)));
		}

		[Fact]
		public void NamedColorsGiveTheirRgbaAndTransparentPaintsNothing()
		{
			var red = new GraphicsColor(GraphicsColors.Red);
			Assert.Equal((1.0, 0.0, 0.0, 1.0), (red.R, red.G, red.B, red.A));

			// the border of the test label: a transparent fill inside a black frame
			var border = new GraphicsShapeRectangle(10, 10, 50, 30)
			{
				Brush = new GraphicsSolidColorBrush(GraphicsColors.Transparent),
				Pen = new GraphicsPen(new GraphicsColor(0, 0, 0, 1)) { LineWidth = 2 },
			};
			using var surface = Render(border);
			Assert.Equal((255, 255, 255), Pixel(surface, 30, 25));
			Assert.Equal((0, 0, 0), Pixel(surface, 10, 25));
		}

		[Fact]
		public void OutlineIsDrawnOverTheFill()
		{
			// a red frame 10 wide on the edge of a blue rectangle: its inner half lies on the fill
			var frame = new GraphicsShapeRectangle(20, 20, 60, 40)
			{
				Brush = new GraphicsSolidColorBrush(GraphicsColors.Blue),
				Pen = new GraphicsPen(GraphicsColors.Red, 10),
			};
			using var surface = Render(frame);
			Assert.True(IsRed(Pixel(surface, 23, 40)));
			Assert.True(IsRed(Pixel(surface, 17, 40)));
			Assert.True(Pixel(surface, 50, 40).b > 200);
		}

		[Fact]
		public void GroupOpacityMultipliesNestedGroupsAndBrush()
		{
			var inner = new GraphicsGroup { Opacity = 0.5 };
			inner.Children.Add(new GraphicsShapeRectangle(0, 0, 10, 10) { Brush = new GraphicsSolidColorBrush(new GraphicsColor(0, 0, 0, 0.5)) });
			var outer = new GraphicsGroup { Opacity = 0.8 };
			outer.Children.Add(inner);
			using var surface = Render(outer);

			// black at alpha 0.8 * 0.5 * 0.5 = 0.2 over white gives 255 * 0.8 = 204
			Assert.InRange(Pixel(surface, 5, 5).r, 202, 206);
		}
	}
}
