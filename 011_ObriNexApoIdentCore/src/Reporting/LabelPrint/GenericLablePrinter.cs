/*
 * Builds the graphics tree for one label and returns its root. CreateLabelGraphics stores the
 * compiler, positions the sheet, draws the background and main canvas, and sets the font sizes and
 * line width. It then hands itself to a text-entries drawer, which does the drawing. DrawLogo adds
 * an image to MainCanvas, so it only works once the canvas exists. MeasureText goes through the
 * stored Compiler, so it only works after CreateLabelGraphics has set it.
 */
using System;
using System.IO;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.Common;
using Obrinex.ApoIdentCore.Reporting.Protocol;
using Obrinex.GtkExtensions.Compiler;
using System.Reflection;

namespace Obrinex.ApoIdentCore.Reporting.LabelPrint;

public class GenericLablePrinter : LabelPrinter {
  #region Constructors

  public GenericLablePrinter(LabelPrinterSettings settings) : base(settings)
  {}

  #endregion Constructors

  #region Overrides

  protected override GraphicsObject CreateLabelGraphics(GraphicsRectangle area,
    GenericGraphicCompiler compiler) {

    // MeasureText reads this field, so it is stored before any step below could measure text.
    Compiler = compiler;
    CalcSheetPosition(area);
    DrawBackground();
    CreateMainCanvas(area);

    // LabelPrinter needs to know which offset and font size the
    // text entries we will draw below should have.
    FontSize = 15;
    SmallFontSize = 12;
    LineWidth = 1;

    var textEntriesDrawer = new LabelPrintTextEntriesDrawer(this, LabelInfo.Form);

    // now draw entrie
    textEntriesDrawer.Draw();

    return VisualRootElement;
  }

  #endregion Overrides

  #region Normal Methodes

  /// <summary>
  /// Draw Obrinex logo on label.
  /// </summary>
  public void DrawLogo(double x_pos, double y_pos, double size) {
    string fileName = Path.GetTempPath();
    // The name comes from the runtime type name, so subclasses write separate files, while
    // repeated calls overwrite the same file.
    fileName = Path.Combine(fileName, $"{GetType().Name}_apo_ident__label_printer_logo.png");

    try {
      var imageResource = "Obrinex.ApoIdentCore.Reporting." +
        $"LabelPrint.Logo.png";
      using (var imgStream = Assembly.GetExecutingAssembly()
          .GetManifestResourceStream(imageResource)!
      ) {
        var bitmap = new Bitmap(imgStream);
        bitmap.Save(fileName, Common.ImageFileType.PNG);
      }

      var image = new GraphicsImage();

      image.FileName = fileName;
      image.Coordinates.X = x_pos;
      image.Coordinates.Y = y_pos;
      image.Coordinates.Width = size;
      image.Coordinates.Height = size;

      MainCanvas.Children.Add(image);
    }  catch (Exception e) {
      Console.WriteLine("Label printer cannot load " +
        $"logo from file {fileName}: {e}");
    }
  }

  /// <summary>
  /// Measures text with font and returns width of it.
  /// </summary>
  public double MeasureText(string text, GraphicsFont font) {
    // Only the width of the compiler's measurement is returned, and the height is dropped.
    return Compiler.MeasureText(text, font).Width;
  }

  #endregion Normal Methodes
}
