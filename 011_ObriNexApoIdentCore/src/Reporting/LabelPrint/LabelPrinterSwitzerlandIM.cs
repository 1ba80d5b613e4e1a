/*
 * Builds one label layout as a graphics tree. CreateLabelGraphics is called through the
 * LabelPrinter base with a target area and a graphic compiler. It prepares the canvas, then places
 * a logo, a substance heading and rows of caption/value pairs from LabelInfo, separated by three
 * horizontal rules. Column positions are measured before drawing: a left caption column, a left
 * value column and a right caption whose value is right-aligned. The right column is moved further
 * left when the identified caption and value need more room. The test ID row holds three pairs:
 * test ID, a date placed in the spare space after it, and the identified value on the right. The
 * logo comes from an embedded resource saved to a temp file, and the label is still built if that
 * step fails.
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
/// Label printer SwitzerlandIM.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class LabelPrinterSwitzerlandIM : LabelPrinter
{
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="settings">
    /// The configuration settings of the label printer.
    /// </param>
    public LabelPrinterSwitzerlandIM(LabelPrinterSettings settings)
        : base(settings)
    {
    }


    /// <summary>
    /// Create label graphics (internal).
    /// </summary>
    protected override GraphicsObject CreateLabelGraphics(
        GraphicsRectangle area, GenericGraphicCompiler compiler)
    {
        // Compiler must be set before any Compiler.MeasureText call below. The canvas is created
        // before drawing because DrawLogo adds directly to MainCanvas.
        Compiler = compiler;
        CalcSheetPosition(area);
        DrawBackground();
        CreateMainCanvas(area);


        // These sizes come first because line_height, area_height and field_height are derived
        // from FontSize.
        FontSize                = 15.0;
        SmallFontSize           = 12.0;
        LineWidth               = 1;

        double column_gap       = 5;
        double x_pos            = 0;
        double y_pos            = 0;
        double x_margin         = 5;
        // The value column starts after the margin, the caption column and a gap. Example:
        // captions measured at 70 give 5 + 70 + 5 = 80.
        double x_field_pos      = x_margin + MeasureBatchFieldColumn() + column_gap;
        // The right-hand caption position is worked back from the right edge. Example: LabelWidth
        // 300, values 60 and captions 50 give 300 - 60 - 5 - 5 - 50 = 180.
        double x_entry_pos      = LabelWidth
                                - MeasureCasNumberEntryColumn()
                                - x_margin
                                - column_gap
                                - MeasureCasNumberFieldColumn();

        // The identified caption is not part of the right caption column, so the width its caption
        // and value need together is measured here.
        double identified       = Compiler.MeasureText(LabelInfo.Identified, NormalFont).Width;
        identified              = identified + Compiler.MeasureText(IdentifiedFieldName, NormalFont).Width;

        // If that pair would start left of x_entry_pos, the right caption column moves left to
        // make room. Example: widths 70 + 60 = 130 on a 300 label give 300 - 130 - 5 - 5 = 160,
        // which replaces 180.
        double identfied_pos    = LabelWidth - identified - column_gap - x_margin;
        if (identfied_pos < x_entry_pos)
        {
            x_entry_pos         = identfied_pos;
        }

        double area_width       = LabelWidth - 2.0 * x_margin;
        double logo_width       = 60;

        // entry_width lets the substance heading reach the right margin. name_entry_width ends one
        // gap before the right captions: 160 - 80 - 5 = 75 in the example.
        double entry_width      = LabelWidth - x_margin - x_field_pos;
        double name_entry_width = x_entry_pos - x_field_pos - column_gap;

        // The space left in the left value area after the test ID value, the date caption and the
        // date value is halved and becomes the spacing before the date. Example: 75 - 20 - 15 - 30
        // = 10, so total_width is 5.
        double total_width      = name_entry_width;
        total_width             = total_width - Compiler.MeasureText(LabelInfo.TestId, NormalFont).Width;
        total_width             = total_width - Compiler.MeasureText(DateFieldName, NormalFont).Width;
        total_width             = total_width - Compiler.MeasureText(LabelInfo.Date, NormalFont).Width;
        total_width /= 2.0;


        // With FontSize 15 these come to 26.25 before a rule, 2.25 below a rule and 22.5 between
        // field rows.
        double line_height      = 1.75 * FontSize;
        double area_height      = 0.15 * FontSize;
        double field_height     = 1.5  * FontSize;



        y_pos       = 0;
        x_pos       = x_margin;
        // The logo is a 60 by 60 square placed 5 units in from the margin and the top.
        DrawLogo(x_pos + 5, y_pos + 5, logo_width);



        // The substance heading goes at y = 60 - 30 = 30, beside the logo, starting in the value
        // column.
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


        // Row one puts the batch caption and value on the left, then the right-hand caption at
        // x_entry_pos with its value right-aligned.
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

        // Row three holds the correction factor, limited to name_entry_width, and has no
        // right-hand pair.
        DrawText(CorrectionFactorFieldName, x_pos, y_pos, NormalFont);
        x_pos       = x_field_pos;
        DrawText(LabelInfo.CorrectionFactor, x_pos, y_pos, NormalFont, name_entry_width);


        // line_height instead of field_height leaves extra space before the second rule.
        y_pos       = y_pos + line_height;
        x_pos       = x_margin;

        DrawHorizentalLine(x_pos, y_pos, area_width, LineWidth);
        y_pos       = y_pos + area_height;
        x_pos       = x_margin;


        DrawText(TestIdFieldName, x_pos, y_pos, NormalFont);
        x_pos       = x_field_pos;
        DrawText(LabelInfo.TestId, x_pos, y_pos, NormalFont);
        // The date caption starts after the test ID value plus the halved spare space: 80 + 20 + 5
        // = 105 in the example. The date value follows one column_gap after its caption, at 105 +
        // 15 + 5 = 125.
        x_pos       = x_pos + Compiler.MeasureText(LabelInfo.TestId, NormalFont).Width;
        x_pos       = x_pos + total_width;

        DrawText(DateFieldName, x_pos, y_pos, NormalFont);
        x_pos       = x_pos + Compiler.MeasureText(DateFieldName, NormalFont).Width;
        x_pos       = x_pos + column_gap;
        DrawText(LabelInfo.Date, x_pos, y_pos, NormalFont);

        // The identified caption uses x_entry_pos, which was moved left above if needed, so the
        // caption and its right-aligned value fit together.
        x_pos       = x_entry_pos;
        DrawText(IdentifiedFieldName, x_pos, y_pos, NormalFont);
        text        = LabelInfo.Identified;
        x_pos       = LabelWidth
                    - x_margin
                    - Compiler.MeasureText(text, NormalFont).Width;
        DrawText(LabelInfo.Identified, x_pos, y_pos, NormalFont);


        y_pos       = y_pos + field_height;
        x_pos       = x_margin;

        // The expiry row uses BoldFont, so its value position comes from the bold caption width
        // and not from x_field_pos.
        DrawText(ExpiryDateFieldName, x_pos, y_pos, BoldFont);
        x_pos       = x_pos
                    + Compiler.MeasureText(ExpiryDateFieldName, BoldFont).Width
                    + column_gap;
        DrawText(LabelInfo.ExpiryDate, x_pos, y_pos, BoldFont);


        y_pos       = y_pos + field_height;
        x_pos       = x_margin;

        // The comment value starts right after its caption and may run to the right margin.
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
        // SetCount sizes the list to four null entries and AsSpan writes into its storage in
        // place. These are the captions drawn at x_margin whose values start at x_field_pos.
        const int entry_count           = 4;
        var strings                     = new List<string>(entry_count);
        CollectionsMarshal.SetCount(strings, entry_count);
        var strings_span                = CollectionsMarshal.AsSpan(strings);

        strings_span[0]                 = BatchFieldName;
        strings_span[1]                 = ProducerFieldName;
        strings_span[2]                 = TestIdFieldName;
        strings_span[3]                 = CorrectionFactorFieldName;

        return MeasureText(strings, NormalFont);
    }


    /// <summary>
    /// MeasureCasNumberFieldColumn.
    /// </summary>
    double MeasureCasNumberFieldColumn()
    {
        // Only two captions are listed because the date caption now sits in the left value area.
        // The identified caption is handled separately in CreateLabelGraphics.
        const int entry_count           = 2;
        var strings                     = new List<string>(entry_count);
        CollectionsMarshal.SetCount(strings, entry_count);
        var strings_span                = CollectionsMarshal.AsSpan(strings);

        strings_span[0]                 = CasNumberFieldName;
        strings_span[1]                 = ReferenceQuantityFieldName;

        return MeasureText(strings, NormalFont);
    }


    /// <summary>
    /// MeasureCasNumberEntryColumn.
    /// </summary>
    double MeasureCasNumberEntryColumn()
    {
        // The right-aligned values of the first two rows and of the test ID row, taken from the
        // current LabelInfo.
        const int entry_count           = 3;
        var strings                     = new List<string>(entry_count);
        CollectionsMarshal.SetCount(strings, entry_count);
        var strings_span                = CollectionsMarshal.AsSpan(strings);

        strings_span[0]                 = LabelInfo.CasNumber;
        strings_span[1]                 = LabelInfo.ReferenceQuantity;
        strings_span[2]                 = LabelInfo.Identified;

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
        // GraphicsImage is given a file name, so the embedded logo is first saved under the temp
        // folder, named after the runtime class.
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
            // Any exception is only written to the console; the logo is left out and drawing
            // continues.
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
        // The caption strings are drawn and also measured, so changing the text of one changes the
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
    /// The name of the correction factor field.
    /// </summary>
    string CorrectionFactorFieldName
    {
        get
        {
            return "f (NRF):";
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
    /// The name of the identified field.
    /// </summary>
    string IdentifiedFieldName
    {
        get
        {
            return "entspricht:";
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
