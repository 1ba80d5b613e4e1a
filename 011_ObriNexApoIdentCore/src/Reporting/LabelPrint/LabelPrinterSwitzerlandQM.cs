/*
 * Builds one label layout as a graphics tree. CreateLabelGraphics is called through the
 * LabelPrinter base with a target area and a graphic compiler. It prepares the canvas, then places
 * a logo, a substance heading and rows of caption/value pairs read from LabelInfo, divided by
 * three horizontal rules. Column positions come from three measuring helpers run before drawing: a
 * left caption column, a left value column and a right caption with a right-aligned value. Each
 * row resets x_pos to the margin and moves y_pos down by a multiple of FontSize. The logo is saved
 * from an embedded resource to a temp file, and a failure there only drops the logo.
 */
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.GtkExtensions.Compiler;

using System;
using System.IO;
using System.Runtime.Versioning;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Reflection;

using Obrinex.Common;

namespace Obrinex.ApoIdentCore.Reporting.LabelPrint
{


/// <summary>
/// Label printer SwitzerlandQM.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class LabelPrinterSwitzerlandQM : LabelPrinter
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="settings">
    /// The configuration settings of the label printer.
    /// </param>
    public LabelPrinterSwitzerlandQM(LabelPrinterSettings settings)
        : base(settings)
    {
    }


    /// <summary>
    /// Create label graphics (internal).
    /// </summary>
    protected override GraphicsObject CreateLabelGraphics(
        GraphicsRectangle area, GenericGraphicCompiler compiler)
    {
        // Compiler is set first because the Compiler.MeasureText calls below use it. The canvas is
        // created before DrawLogo adds its image to MainCanvas.
        Compiler = compiler;
        CalcSheetPosition(area);
        DrawBackground();
        CreateMainCanvas(area);


        // These values are set before spacing is derived, since line_height, area_height and
        // field_height are multiples of FontSize.
        FontSize                = 15.0;
        SmallFontSize           = 12.0;
        LineWidth               = 1;

        double column_gap       = 5;
        double x_pos            = 0;
        double y_pos            = 0;
        double x_margin         = 5;
        // The value column follows the margin, the caption column and a gap. Example: captions
        // measured at 70 give 5 + 70 + 5 = 80.
        double x_field_pos      = x_margin + MeasureBatchFieldColumn() + column_gap;
        // The right-hand caption position is worked back from the right edge. Example: LabelWidth
        // 300, values 60 and captions 50 give 300 - 60 - 5 - 5 - 50 = 180.
        double x_entry_pos      = LabelWidth
                                - MeasureCasNumberEntryColumn()
                                - x_margin
                                - column_gap
                                - MeasureCasNumberFieldColumn();

        double area_width       = LabelWidth - 2.0 * x_margin;
        double logo_width       = 60;

        // entry_width runs to the right margin for the substance heading. name_entry_width ends
        // one gap before the right captions: 180 - 80 - 5 = 95 in the example.
        double entry_width      = LabelWidth - x_margin - x_field_pos;
        double name_entry_width = x_entry_pos - x_field_pos - column_gap;


        // With FontSize 15 these are 26.25 before a rule, 2.25 below a rule and 22.5 between field
        // rows.
        double line_height      = 1.75 * FontSize;
        double area_height      = 0.15 * FontSize;
        double field_height     = 1.5  * FontSize;



        y_pos       = 0;
        x_pos       = x_margin;
        // The logo is a 60 by 60 square, placed 5 units in from the margin and the top.
        DrawLogo(x_pos + 5, y_pos + 5, logo_width);



        // The substance heading sits at y = 60 - 30 = 30, beside the logo, in the value column.
        y_pos       = logo_width - 2 * FontSize;
        x_pos       = x_field_pos;

        string text = LabelInfo.Substance;
        DrawText(text, x_pos, y_pos, NormalFont, entry_width);



        y_pos       = logo_width;
        x_pos       = x_margin;

        // Each rule is followed by area_height, so the next row starts just below it.
        DrawHorizentalLine(x_pos, y_pos, area_width, LineWidth);
        y_pos       = y_pos + area_height;
        x_pos       = x_margin;


        // Row one puts the batch caption and value on the left and the right-hand caption at
        // x_entry_pos, with its value right-aligned.
        DrawText(BatchFieldName, x_pos, y_pos, NormalFont);
        x_pos       = x_field_pos;
        DrawText(LabelInfo.Batch, x_pos, y_pos, NormalFont, name_entry_width);

        x_pos       = x_entry_pos;
        DrawText(CasNumberFieldName, x_pos, y_pos, NormalFont);
        text        = LabelInfo.CasNumber;
        // A right-aligned value starts at LabelWidth minus the margin minus its width, e.g. 300 -
        // 5 - 40 = 255.
        x_pos       = LabelWidth
                    - x_margin
                    - Compiler.MeasureText(text, NormalFont).Width;
        DrawText(text, x_pos, y_pos, NormalFont);


        y_pos       = y_pos + field_height;
        x_pos       = x_margin;

        DrawText(ProducerFieldName, x_pos, y_pos, NormalFont);
        x_pos       = x_field_pos;
        DrawText(LabelInfo.Producer, x_pos, y_pos, NormalFont, name_entry_width);

        x_pos       =  x_entry_pos;
        DrawText(ReferenceQuantityFieldName, x_pos, y_pos, NormalFont);
        text        = LabelInfo.ReferenceQuantity;
        x_pos       = LabelWidth
                    - x_margin
                    - Compiler.MeasureText(text, NormalFont).Width;
        DrawText(LabelInfo.ReferenceQuantity, x_pos, y_pos, NormalFont);


        y_pos       = y_pos + field_height;
        x_pos       = x_margin;

        DrawText(ContentFieldName, x_pos, y_pos, NormalFont);
        x_pos       = x_field_pos;
        // Both content values share one string that may run to the right margin, since this row
        // has no right-hand pair.
        text        = "THC: " + LabelInfo.THCContent + "   CBD: " + LabelInfo.CBDContent;
        DrawText(text, x_pos, y_pos, NormalFont, LabelWidth - x_pos - x_margin);



        // line_height gives extra space before the second rule.
        y_pos       = y_pos + line_height;
        x_pos       = x_margin;

        DrawHorizentalLine(x_pos, y_pos, area_width, LineWidth);
        y_pos       = y_pos + area_height;
        x_pos       = x_margin;


        // The test ID value has no width limit, unlike the batch and producer values.
        DrawText(TestIdFieldName, x_pos, y_pos, NormalFont);
        x_pos       = x_field_pos;
        DrawText(LabelInfo.TestId, x_pos, y_pos, NormalFont);

        x_pos       = x_entry_pos;
        DrawText(DateFieldName, x_pos, y_pos, NormalFont);
        text        = LabelInfo.Date;
        x_pos       = LabelWidth
                    - x_margin
                    - Compiler.MeasureText(text, NormalFont).Width;
        DrawText(LabelInfo.Date, x_pos, y_pos, NormalFont);


        y_pos       = y_pos + field_height;
        x_pos       = x_margin;

        // The expiry row is bold, so its value position is measured from the bold caption and does
        // not use x_field_pos.
        DrawText(ExpiryDateFieldName, x_pos, y_pos, BoldFont);
        x_pos       = x_pos
                    + Compiler.MeasureText(ExpiryDateFieldName, BoldFont).Width
                    + column_gap;
        DrawText(LabelInfo.ExpiryDate, x_pos, y_pos, BoldFont);


        y_pos       = y_pos + field_height;
        x_pos       = x_margin;

        // The comment value follows its own caption and may run to the right margin.
        DrawText(CommentFieldName, x_pos, y_pos, NormalFont);
        x_pos       = x_pos
                    + Compiler.MeasureText(CommentFieldName, NormalFont).Width
                    + column_gap;
        DrawText(LabelInfo.Comment, x_pos, y_pos, NormalFont, LabelWidth - x_pos - x_margin);



        y_pos       = y_pos + line_height;
        x_pos       = x_margin;

        DrawHorizentalLine(x_pos, y_pos, area_width, LineWidth);
        y_pos       = y_pos + area_height;
        x_pos       = x_margin;


        // The address is drawn in SmallFont below the third rule.
        DrawText(LabelInfo.Address, x_pos, y_pos, SmallFont, LabelWidth - x_margin);


        // The base class's root element is returned as the finished label graphics.
        return VisualRootElement;
    }


    /// <summary>
    /// MeasureBatchFieldColumn.
    /// </summary>
    double MeasureBatchFieldColumn()
    {
        // SetCount makes four null entries and AsSpan writes into the list's storage in place.
        // These are the captions drawn at x_margin whose values start at x_field_pos.
        const int entry_count           = 4;
        var strings                     = new List<string>(entry_count);
        CollectionsMarshal.SetCount(strings, entry_count);
        var strings_span                = CollectionsMarshal.AsSpan(strings);

        strings_span[0]                 = BatchFieldName;
        strings_span[1]                 = ProducerFieldName;
        strings_span[2]                 = TestIdFieldName;
        strings_span[3]                 = ContentFieldName;

        return MeasureText(strings, NormalFont);
    }


    /// <summary>
    /// MeasureCasNumberFieldColumn.
    /// </summary>
    double MeasureCasNumberFieldColumn()
    {
        // The captions drawn at x_entry_pos in the batch, producer and test ID rows.
        const int entry_count           = 3;
        var strings                     = new List<string>(entry_count);
        CollectionsMarshal.SetCount(strings, entry_count);
        var strings_span                = CollectionsMarshal.AsSpan(strings);

        strings_span[0]                 = CasNumberFieldName;
        strings_span[1]                 = ReferenceQuantityFieldName;
        strings_span[2]                 = DateFieldName;

        return MeasureText(strings, NormalFont);
    }


    /// <summary>
    /// MeasureCasNumberEntryColumn.
    /// </summary>
    double MeasureCasNumberEntryColumn()
    {
        // The right-aligned values of those rows come from the current LabelInfo, so the right
        // column moves with the data.
        const int entry_count           = 3;
        var strings                     = new List<string>(entry_count);
        CollectionsMarshal.SetCount(strings, entry_count);
        var strings_span                = CollectionsMarshal.AsSpan(strings);

        strings_span[0]                 = LabelInfo.CasNumber;
        strings_span[1]                 = LabelInfo.ReferenceQuantity;
        strings_span[2]                 = LabelInfo.Date;

        return MeasureText(strings, NormalFont);
    }


    /// <summary>
    /// DrawLogo.
    /// </summary>
    void DrawLogo(
        double x_pos,
        double y_pos,
        double size)
    {
        // GraphicsImage takes a file name, so the embedded logo is first saved to the temp folder
        // under a name built from the runtime class name.
        var folder = Path.GetTempPath();
        var name   = GetType().Name + "_apo_ident__label_printer_logo.png";
        var file   = Path.Combine(folder, name);

        try
        {
            const string resource_name          = "Obrinex.ApoIdentCore.Reporting.LabelPrint.Logo.png";
            // The resource is read and saved as PNG on every call.
            using (var resource_stream          = Assembly
                                                .GetExecutingAssembly()
                                                .GetManifestResourceStream(resource_name))
            {
                var image                       = new Bitmap(resource_stream);
                image.Save(file, ImageFileType.PNG);
            }

            var logo                            = new GraphicsImage()
                                                {
                                                    FileName = file
                                                };

            logo.Coordinates.X                  = x_pos;
            logo.Coordinates.Y                  = y_pos;
            logo.Coordinates.Width              = size;
            logo.Coordinates.Height             = size;

            MainCanvas.Children.Add(logo);
        }
        catch (Exception exception)
        {
            // Any exception is only written to the console; the logo is left out and the label is
            // still drawn.
            Console.WriteLine("Label printer cannot load logo from file {0}: {1}",
                              file,
                              exception);
        }
    }




    /// <summary>
    /// The name of the batch field.
    /// </summary>
    string BatchFieldName
    {
        // Caption strings are both drawn and measured, so changing the text of one shifts the
        // column positions.
        get
        {
            return "Charge:";
        }
    }


    /// <summary>
    /// The name of the producer field.
    /// </summary>
    string ProducerFieldName
    {
        get
        {
            return "Hersteller:";
        }
    }


    /// <summary>
    /// The name of the cas number field.
    /// </summary>
    string CasNumberFieldName
    {
        get
        {
            return "PZN:";
        }
    }


    /// <summary>
    /// The name of the reference quantity field.
    /// </summary>
    string ReferenceQuantityFieldName
    {
        get
        {
            return "Menge:";
        }
    }


    /// <summary>
    /// The name of the content field.
    /// </summary>
    string ContentFieldName
    {
        get
        {
            return "Gehalt:";
        }
    }


    /// <summary>
    /// The name of the test ID field.
    /// </summary>
    string TestIdFieldName
    {
        get
        {
            return "Prüfung:";
        }
    }


    /// <summary>
    /// The name of the date field.
    /// </summary>
    string DateFieldName
    {
        get
        {
            return "am:";
        }
    }


    /// <summary>
    /// The name of the expiry date field.
    /// </summary>
    string ExpiryDateFieldName
    {
        get
        {
            return "Verwendbar bis:";
        }
    }


    /// <summary>
    /// The name of the optional comment field.
    /// </summary>
    string CommentFieldName
    {
        get
        {
            return "Bemerkung:";
        }
    }
}
}
