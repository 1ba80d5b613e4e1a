/*
 * Starts the GTK backend and shows a window with an enum combo box. It then writes the drawing PNG
 * before Application.Run, so the file exists before the main loop or the dialog starts. Once the
 * loop runs, one idle callback shows the chosen standard dialog, prints its Response and quits.
 * RenderDrawing writes a scratch PNG for the image element, builds a GraphicsGroup tree and has
 * GraphicsCompiler traverse it through CairoGraphicCompiler onto an image surface.
 */
using System;
using Gtk;
using Obrinex.Common;
using Obrinex.Common.I18n;
using Obrinex.GtkExtensions.Compiler;
using Obrinex.GtkExtensions.StandardDialogs;
using Obrinex.GtkExtensions.Widgets;
using Obrinex.GuiExtensions.Dialog;

/// <summary>
/// GtkExtensions example: a window with an EnumComboBox, one standard dialog whose answer is
/// printed, and a drawing rendered by CairoGraphicCompiler into a PNG file.
/// Usage: GtkExtensionsExample [question|info|error] [drawing.png] [dialog timeout in ms]
/// </summary>
static class Program
{
	enum SampleForm
	{
		[I18NEnumGetString("Solid substance")] Solid,
		[I18NEnumGetString("Liquid substance")] Liquid,
		[I18NEnumGetString("Cannabis flower")] Cannabis,
	}

	static int Main(string[] args)
	{
		// With no arguments, the program shows a question dialog, writes
		// gtk-extensions-example.png and uses a timeout of 0. A third argument that is not a
		// non-negative integer makes uint.Parse throw before any window is built.
		string dialog = args.Length > 0 ? args[0] : "question";
		string png = args.Length > 1 ? args[1] : "gtk-extensions-example.png";
		uint timeout = args.Length > 2 ? uint.Parse(args[2]) : 0;

		Backend.Init(Backend.BackendToolkitType.GTK, true);

		var combo = new EnumComboBox<SampleForm>();
		combo.SelectionChanged += (s, e) => Console.WriteLine("EnumComboBox selection: " + combo.CurrentItem);
		// Active is an index into the combo box items, so 1 selects the second item; the
		// SelectionChanged handler is attached before this.
		combo.GtkComboBox.Active = 1;

		// The box is not homogeneous and puts 6 pixels between children; the label and the combo
		// are packed without expand or fill.
		var box = new VBox(false, 6) { BorderWidth = 12 };
		box.PackStart(new Label("Sample form:") { Xalign = 0 }, false, false, 0);
		box.PackStart(combo.GtkComboBox, false, false, 0);
		var window = new Window("GtkExtensions example") { DefaultWidth = 360, DefaultHeight = 160 };
		window.Add(box);
		window.DeleteEvent += (s, e) => Application.Quit();
		window.ShowAll();

		RenderDrawing(png);
		Console.WriteLine("Drawing written to " + png);

		// The callback runs only after Application.Run has started the loop, and returning false
		// removes it, so the dialog appears once; Application.Quit then ends the program even
		// while the window is open.
		GLib.Idle.Add(() =>
		{
			// Any dialog word other than info or error, for example warning, gives a question
			// dialog with the question message.
			var arg = new DialogArgsTempleate
			{
				StandardDialogType = dialog switch
				{
					"info" => StandardDialogType.InfoDialog,
					"error" => StandardDialogType.ErrorDialog,
					_ => StandardDialogType.QuestionDialog,
				},
				Title = "GtkExtensions example",
				Message = dialog == "error" ? "Something went wrong." : dialog == "info" ? "The drawing is written." : "Do you like the drawing?",
				TimeOutMilliSeconds = timeout,
			};
			StandardDialog.ShowStandardDialog(window, arg);
			Console.WriteLine("Dialog response: " + arg.Response);
			Application.Quit();
			return false;
		});
		Application.Run();
		return 0;
	}

	/// <summary>A rectangle, a line, a circle, a text paragraph and an image, 400 x 200 pixels.</summary>
	static void RenderDrawing(string png)
	{
		// GraphicsImage deletes its file when the drawing is disposed: a scratch copy
		string image_file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"gtk-extensions-example-{Environment.ProcessId}.png");
		using (var pixbuf = new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, 40, 40))
		{
			pixbuf.Fill(0x2a9d8fff);
			new Bitmap(pixbuf).Save(image_file, ImageFileType.PNG);
		}

		var root = new GraphicsGroup();
		root.Children.Add(new GraphicsShapeRectangle(0, 0, 400, 200) { Brush = new GraphicsSolidColorBrush(GraphicsColors.White) });
		root.Children.Add(new GraphicsShapeRectangle(20, 20, 120, 60)
		{
			Brush = new GraphicsSolidColorBrush(GraphicsColors.Red),
			Pen = new GraphicsPen(GraphicsColors.Black, 2),
		});
		root.Children.Add(new GraphicsShapeLine(20, 100, 380, 100) { Pen = new GraphicsPen(GraphicsColors.Blue, 3) });
		root.Children.Add(new GraphicsShapeCircle(200, 50, 30) { Brush = new GraphicsSolidColorBrush(GraphicsColors.Green) });
		root.Children.Add(new GraphicsTextParagraph
		{
			Text = "GtkExtensions renders this paragraph with Pango and wraps it into its box.",
			Coordinates = new GraphicsRectangle(20, 115, 300, 70),
			Font = new GraphicsFont { FontName = "Liberation Sans", FontSize = 14 },
		});
		var image = new GraphicsImage { FileName = image_file };
		image.Coordinates = new GraphicsRectangle(320, 20, 60, 60);
		root.Children.Add(image);

		// The 400 x 200 surface matches the size of the white background rectangle.
		var surface = new Cairo.ImageSurface(Cairo.Format.Argb32, 400, 200);
		using (var compiler = new CairoGraphicCompiler(new Cairo.Context(surface)))
		using (var graphics = new GraphicsCompiler(root, compiler))
		{
			// WriteToPng follows the traversal and stays inside both using blocks.
			graphics.TraverseVisualTree();
			surface.WriteToPng(png);
		}
	}
}
