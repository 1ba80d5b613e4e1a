/*
 * Lays out one label variant in the 480 by 240 coordinate space of LabelPrinter.
 * CreateLabelGraphics, called back by the printing backend, sets Compiler, builds the sheet
 * position and MainCanvas, sets font sizes, then derives three column starts from measured caption
 * and value widths. Rows are drawn top to bottom: logo and substance, batch and code, producer and
 * quantity, correction factor, test with date and result, bold expiry, comment, and the address in
 * the small font, split by three horizontal lines. The captions are fixed literals rather than
 * catalog strings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using Obrinex.Common;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Internationalization;
using Obrinex.ApoIdentCore.Reporting.ReportData;
using Obrinex.GtkExtensions.Compiler;
using Obrinex.GtkExtensions.Printing;
using Catalog = Obrinex.Unix.Catalog;

namespace Obrinex.ApoIdentCore.Reporting.LabelPrint
{
  #region LabelPrinterAustriaIM

  [System.Runtime.Versioning.SupportedOSPlatform("windows")]
  public sealed class LabelPrinterAustriaIM : LabelPrinter
  {
    #region C'tors

    public LabelPrinterAustriaIM(LabelPrinterSettings settings) : base(settings)
    {
    }

    #endregion

    #region Protected method

    protected override GraphicsObject CreateLabelGraphics(GraphicsRectangle area, GenericGraphicCompiler compiler)
    {
      Compiler = compiler;

      // This order matters: CalcSheetPosition reads Compiler.ReferenceDpi, and MainCanvas must
      // exist before DrawLogo or DrawText add to it.
      CalcSheetPosition(area);
      DrawBackground();
      CreateMainCanvas(area);

      // Set before the first NormalFont, BoldFont or SmallFont access, since those fonts keep the
      // size they first see.
      FontSize      = 15;
      SmallFontSize = 12;
      LineWidth = 1;

      double coloumn_distance = 5;

      double x_pos = 0;
      double y_pos = 0;
      {

        double margin = 5;

        double x_coloumn1 = margin;
        // Column 2 starts after the widest left caption; column 3 is placed so the widest right
        // caption, a gap and the widest right value end at the right margin.
        double x_coloumn2 = x_coloumn1 + MeasureBatchFieldColumn() + coloumn_distance;
        double x_coloumn3 = LabelWidth - MeasureCasNumberEntryColumn() - margin - coloumn_distance - MeasureCasNumberFieldColumn();

        // The Identified row is checked on its own because its caption is not among the measured
        // right captions; the start further left wins. If that caption plus value measure 120,
        // x_coloumn3_a is 480 - 120 - 5 - 5 = 350.
        double x_coloumn3_a = Compiler.MeasureText(LabelInfo.Identified, NormalFont).Width;
        x_coloumn3_a += Compiler.MeasureText(IdentifiedFieldName, NormalFont).Width;
        x_coloumn3_a = LabelWidth - x_coloumn3_a - coloumn_distance - margin;

        if (x_coloumn3_a < x_coloumn3) x_coloumn3 = x_coloumn3_a;

        // lines
        double line_margin = margin;
        // Lines span from x 5 to 475.
        double line_width = LabelWidth - 2 * margin;

        // substance name
        double substance_x = LabelWidth - margin - x_coloumn2;
        double substance_y = 60d;   //fixed position

        // column 2
        double line_coloumn2_width = x_coloumn3 - x_coloumn2 - coloumn_distance;

        // Column date
        double date_distance = line_coloumn2_width;
        date_distance -= Compiler.MeasureText(LabelInfo.TestId, NormalFont).Width;
        date_distance -= Compiler.MeasureText(DateFieldName, NormalFont).Width;
        date_distance -= Compiler.MeasureText(LabelInfo.Date, NormalFont).Width;
        date_distance /= 2;

        double line_space = 1.75 * FontSize;
        double hline_space = 0.15 * FontSize;
        double entry_space = 1.5 * FontSize;

        y_pos = 0;
        x_pos = margin;

        // The logo is a square of side substance_y, 60, at (10, 5), sized to the band above the
        // first line.
        DrawLogo(x_pos + 5, y_pos + 5, substance_y);

        y_pos = substance_y - 2 * FontSize;
        x_pos = x_coloumn2;
        DrawText(LabelInfo.Substance, x_pos, y_pos, NormalFont, substance_x);

        y_pos = substance_y;
        x_pos = line_margin;
        DrawHorizentalLine(x_pos, y_pos, line_width, LineWidth);

        y_pos = y_pos + hline_space; 
        x_pos = x_coloumn1;
        DrawText(BatchFieldName, x_pos, y_pos, NormalFont);
        x_pos = x_coloumn2;
        DrawText(LabelInfo.Batch, x_pos, y_pos, NormalFont, line_coloumn2_width);
        x_pos = x_coloumn3;
        DrawText(CasNumberFieldName, x_pos, y_pos, NormalFont);
        // Right column values are right-aligned: x = LabelWidth - margin - measured width.
        x_pos = LabelWidth - margin - Compiler.MeasureText(LabelInfo.CasNumber, NormalFont).Width;
        DrawText(LabelInfo.CasNumber, x_pos, y_pos, NormalFont);

        y_pos = y_pos + entry_space;
        x_pos = x_coloumn1;
        DrawText(ProducerFieldName, x_pos, y_pos, NormalFont);
        x_pos = x_coloumn2;
        DrawText(LabelInfo.Producer, x_pos, y_pos, NormalFont, line_coloumn2_width);
        x_pos = x_coloumn3;
        DrawText(ReferenceQuantityFieldName, x_pos, y_pos, NormalFont);
        x_pos = LabelWidth - margin - Compiler.MeasureText(LabelInfo.ReferenceQuantity, NormalFont).Width;
        DrawText(LabelInfo.ReferenceQuantity, x_pos, y_pos, NormalFont);

        y_pos = y_pos + entry_space;
        x_pos = x_coloumn1;
        DrawText(CorrectionFactorFieldName, x_pos, y_pos, NormalFont);
        x_pos = x_coloumn2;
        DrawText(LabelInfo.CorrectionFactor, x_pos, y_pos, NormalFont, line_coloumn2_width);
        y_pos = y_pos + line_space;

        x_pos = line_margin;
        DrawHorizentalLine(x_pos, y_pos, line_width, LineWidth);

        y_pos = y_pos + hline_space;
        x_pos = x_coloumn1;
        DrawText(TestIdFieldName, x_pos, y_pos, NormalFont);
        x_pos = x_coloumn2;
        DrawText(LabelInfo.TestId, x_pos, y_pos, NormalFont);
        // Date caption and date follow the test ID on the same row, each x advanced by the
        // previous measured width.
        x_pos += Compiler.MeasureText(LabelInfo.TestId, NormalFont).Width + date_distance;
        DrawText(DateFieldName, x_pos, y_pos, NormalFont);
        x_pos += Compiler.MeasureText(DateFieldName, NormalFont).Width + coloumn_distance;
        DrawText(LabelInfo.Date, x_pos, y_pos, NormalFont);

        x_pos = x_coloumn3;
        DrawText(IdentifiedFieldName, x_pos, y_pos, NormalFont);
        x_pos = LabelWidth - margin - Compiler.MeasureText(LabelInfo.Identified, NormalFont).Width;
        DrawText(LabelInfo.Identified, x_pos, y_pos, NormalFont);

        y_pos = y_pos + entry_space;
        x_pos = x_coloumn1;
        DrawText(ExpiryDateFieldName, x_pos, y_pos, BoldFont);
        x_pos += Compiler.MeasureText(ExpiryDateFieldName, BoldFont).Width + coloumn_distance;
        DrawText(LabelInfo.ExpiryDate, x_pos, y_pos, BoldFont);

        y_pos = y_pos + entry_space;
        x_pos = x_coloumn1;
        DrawText(CommentFieldName, x_pos, y_pos, NormalFont);
        // The comment starts after its caption and wraps at the right margin.
        x_pos = x_coloumn1 + Compiler.MeasureText(CommentFieldName, NormalFont).Width + coloumn_distance;
        DrawText(LabelInfo.Comment, x_pos, y_pos, NormalFont, LabelWidth - x_pos - margin);
        y_pos = y_pos + line_space;

        x_pos = line_margin;
        DrawHorizentalLine(x_pos, y_pos, line_width, LineWidth);

        y_pos = y_pos + hline_space;
        x_pos = x_coloumn1;
        DrawText(LabelInfo.Address, x_pos, y_pos, SmallFont, LabelWidth - margin);
      }
      return VisualRootElement;
    }

    private double MeasureBatchFieldColumn()
    {
      var values = new List<string> { BatchFieldName, ProducerFieldName, TestIdFieldName, CorrectionFactorFieldName };
      return MeasureText(values, NormalFont);
    }

    private double MeasureCasNumberFieldColumn()
    {
      var values = new List<string> { CasNumberFieldName, ReferenceQuantityFieldName };
      return MeasureText(values, NormalFont);
    }

    private double MeasureCasNumberEntryColumn()
    {
      var values = new List<string> { LabelInfo.CasNumber, LabelInfo.ReferenceQuantity, LabelInfo.Identified };
      return MeasureText(values, NormalFont);
    }

    /// <summary>
    /// Copies the embedded logo resource into a temp file named after the runtime type, overwriting
    /// it on each call, and points a GraphicsImage at that path. Any failure, including a missing
    /// resource that gives a null stream, is logged and the label is printed without a logo.
    /// </summary>
    private void DrawLogo(double x_pos, double y_pos, double size)
    {
      string file = Path.GetTempPath();
      file = Path.Combine(file, GetType().Name + "_apo_ident__label_printer_logo.png");

      try
      {
        string resource_name = "Obrinex.ApoIdentCore.Reporting.LabelPrint.Logo.png";
        using (Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resource_name))
        {
          var image = new Bitmap(stream);
          image.Save(file, ImageFileType.PNG);
        }
        GraphicsImage image_x = new GraphicsImage() { FileName = file };
        image_x.Coordinates.X = x_pos;
        image_x.Coordinates.Y = y_pos;
        image_x.Coordinates.Width = size;
        image_x.Coordinates.Height = size;
        MainCanvas.Children.Add(image_x);
      }
      catch (Exception ex)
      {
        Console.WriteLine($"Label printer cannot load logo from file {file}: {ex}");
      }
    }

    #endregion

    #region Private properties

    /// <summary>
    /// Captions are returned as fixed strings, so they do not change with the catalog language.
    /// </summary>
    private string BatchFieldName
    {
      get { return "Charge:"; }
    }

    private string ProducerFieldName
    {
      get { return "Hersteller:"; }
    }

    private string CasNumberFieldName
    {
      get { return "PZN:"; }
    }

    private string ReferenceQuantityFieldName
    {
      get { return "Menge:"; }
    }

    private string CorrectionFactorFieldName
    {
      get { return "f (NRF):"; }
    }

    private string TestIdFieldName
    {
      get { return "Prüfung:"; }
    }

    private string DateFieldName
    {
      get { return "am:"; }
    }

    private string IdentifiedFieldName
    {
      get { return "entspricht:"; }
    }

    private string ExpiryDateFieldName
    {
      get { return "Verwendbar bis:"; }
    }

    private string CommentFieldName
    {
      get { return "Bemerkung:"; }
    }

    #endregion
  }

  #endregion
}
