/*
 * Builds the IM variant of the label. The layout has a logo and substance name at the top, then
 * rows of captions and values in a left and a right column pair, three horizontal rules, and the
 * address in small type at the bottom. The LabelPrinter base calls CreateLabelGraphics as an
 * override. It stores the compiler, runs the inherited sheet, background and canvas steps, and
 * then measures label texts through the compiler to derive the column edges. It then draws row by
 * row onto MainCanvas. The Measure helpers supply the column widths, DrawLogo adds the embedded
 * logo through a temporary PNG, and the private properties supply the fixed captions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Obrinex.Common;
using Obrinex.GtkExtensions.Compiler;
using Obrinex.ApoIdentCommon.ApoConfig;

namespace Obrinex.ApoIdentCore.Reporting.LabelPrint
{
    /// <summary>
    /// Usa IM label printer
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public sealed class LabelPrinterUsaIM : LabelPrinter
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name='settings'>label printer settings</param>
        public LabelPrinterUsaIM(LabelPrinterSettings settings)
            : base(settings)
        {
        }


        /// <summary>
        /// create label graphics
        /// </summary>
        /// <param name='area'>area</param>
        /// <param name="compiler">compiler</param>
        protected override GraphicsObject CreateLabelGraphics(GraphicsRectangle area, GenericGraphicCompiler compiler)
        {
            // Assigned before any layout work, because the width calculations below call
            // Compiler.MeasureText.
            Compiler = compiler;

            CalcSheetPosition(area);
            DrawBackground();
            CreateMainCanvas(area);

            FontSize = 15.0;
            SmallFontSize = 12.0;
            LineWidth = 1.0;
            double field_column_spacing = 5.0;         // spacing between double columns: field names & entries
            double alignment_offset     = 5.0;
            double x_pos;
            double y_pos;
            double left_margin       = field_column_spacing;
            // Left captions start at left_margin and their values at text_field_width. If
            // MeasureBatchFieldColumn returns 90, text_field_width = 5 + 90 + 5 = 100.
            double text_field_width  = left_margin + MeasureBatchFieldColumn() + field_column_spacing;
            // Start of the right caption column: the label width minus the right value block, the
            // right caption block and both spacings. With LabelWidth 480, value column 80 and
            // caption column 85, this gives 480 - 80 - 5 - 5 - 85 = 305.
            double text_area_width   = LabelWidth - MeasureCasNumberEntryColumn() - left_margin - field_column_spacing - MeasureCasNumberFieldColumn();
            // The identified caption and value share the right column and are not in the caption
            // measure, so the space they need is computed on its own. With widths 40 and 70 it is
            // 480 - 110 - 10 = 360, and only a result below text_area_width (305) would move that
            // column left.
            double identified_field_width = Compiler.MeasureText(LabelInfo.Identified, NormalFont).Width;
            identified_field_width += Compiler.MeasureText(IdentifiedFieldName, NormalFont).Width;
            identified_field_width  = LabelWidth - identified_field_width - field_column_spacing - left_margin;
            if (identified_field_width < text_area_width)
            {
                text_area_width = identified_field_width;
            }
            // Length of each horizontal rule, leaving left_margin free on both sides.
            double text_width        = LabelWidth - 2.0 * left_margin;
            double logo_height       = 60.0;
            // The substance line may run from the value column to the right margin. Left values in
            // shared rows stop field_column_spacing before the right column, which gives 305 - 100
            // - 5 = 200 in the example above.
            double text_width_full   = LabelWidth - left_margin - text_field_width;
            double text_width_narrow = text_area_width - text_field_width - field_column_spacing;
            // Half the space left in the narrow column after the test id (50), the "on:" caption
            // (20) and the date (70): (200 - 50 - 20 - 70) / 2 = 30. It becomes the gap between
            // the test id and the date caption.
            double date_width        = text_width_narrow;
            date_width              -= Compiler.MeasureText(LabelInfo.TestId, NormalFont).Width;
            date_width              -= Compiler.MeasureText(DateFieldName, NormalFont).Width;
            date_width              -= Compiler.MeasureText(LabelInfo.Date, NormalFont).Width;
            date_width              /= 2.0;
            // At font size 15 the step before a rule is 26.25, the step between plain rows is
            // 22.5, and the gap below each rule is 2.25.
            double y_pos_step_1      = 1.75 * FontSize;
            double y_spacing         = 0.15 * FontSize;
            double y_pos_step_2      = 1.5  * FontSize;

            // first line: logo & product name
            y_pos  = 0.0;
            x_pos  = left_margin;
            // The logo is a 60 by 60 square inset by alignment_offset, placed at (10, 5). The
            // substance text then sits beside it in the value column at y = 60 - 2 * 15 = 30.
            DrawLogo(x_pos + alignment_offset, y_pos + alignment_offset, logo_height);
            y_pos = logo_height - 2.0 * FontSize;
            x_pos = text_field_width;
            DrawText(LabelInfo.Substance, x_pos, y_pos, NormalFont, text_width_full);

            // 2nd line
            y_pos  = logo_height;
            x_pos  = left_margin;
            // The first rule is at y 60. This row's text starts at 62.25, and the next two rows
            // fall at 84.75 and 107.25.
            DrawHorizentalLine(x_pos, y_pos, text_width, LineWidth);
            y_pos += y_spacing;
            x_pos  = left_margin;
            DrawText(BatchFieldName, x_pos, y_pos, NormalFont);
            x_pos  = text_field_width;
            DrawText(LabelInfo.Batch, x_pos, y_pos, NormalFont, text_width_narrow);
            x_pos  = text_area_width;
            DrawText(CasNumberFieldName, x_pos, y_pos, NormalFont);
            // Right-aligned value: its measured width is subtracted from the right margin, so a
            // longer value grows leftward toward its caption.
            x_pos  = LabelWidth - left_margin - Compiler.MeasureText(LabelInfo.CasNumber, NormalFont).Width;
            DrawText(LabelInfo.CasNumber, x_pos, y_pos, NormalFont);

            // 3rd line
            y_pos += y_pos_step_2;
            x_pos  = left_margin;
            DrawText(ProducerFieldName, x_pos, y_pos, NormalFont);
            x_pos  = text_field_width;
            DrawText(LabelInfo.Producer, x_pos, y_pos, NormalFont, text_width_narrow);
            x_pos  = text_area_width;
            DrawText(ReferenceQuantityFieldName, x_pos, y_pos, NormalFont);
            x_pos  = LabelWidth - left_margin - Compiler.MeasureText(LabelInfo.ReferenceQuantity, NormalFont).Width;
            DrawText(LabelInfo.ReferenceQuantity, x_pos, y_pos, NormalFont);

            // 4th line
            y_pos += y_pos_step_2;
            x_pos  = left_margin;
            DrawText(CorrectionFactorFieldName, x_pos, y_pos, NormalFont);
            x_pos  = text_field_width;
            DrawText(LabelInfo.CorrectionFactor, x_pos, y_pos, NormalFont, text_width_narrow);

            // 5th line
            y_pos += y_pos_step_1;
            x_pos  = left_margin;
            DrawHorizentalLine(x_pos, y_pos, text_width, LineWidth);
            y_pos += y_spacing;
            x_pos  = left_margin;
            DrawText(TestIdFieldName, x_pos, y_pos, NormalFont);
            x_pos  = text_field_width;
            DrawText(LabelInfo.TestId, x_pos, y_pos, NormalFont);
            // The date caption follows the test id after the date_width gap, and the date follows
            // its caption after field_column_spacing, so the three pieces share the narrow column.
            x_pos += Compiler.MeasureText(LabelInfo.TestId, NormalFont).Width + date_width;
            DrawText(DateFieldName, x_pos, y_pos, NormalFont);
            x_pos += Compiler.MeasureText(DateFieldName, NormalFont).Width + field_column_spacing;
            DrawText(LabelInfo.Date, x_pos, y_pos, NormalFont);
            x_pos  = text_area_width;
            DrawText(IdentifiedFieldName, x_pos, y_pos, NormalFont);
            x_pos  = LabelWidth - left_margin - Compiler.MeasureText(LabelInfo.Identified, NormalFont).Width;
            DrawText(LabelInfo.Identified, x_pos, y_pos, NormalFont);

            // 6th line
            y_pos += y_pos_step_2;
            x_pos  = left_margin;
            // Caption and value are bold. MeasureBatchFieldColumn measures with BoldFont, so the
            // column width also covers this caption.
            DrawText(ExpiryDateFieldName, x_pos, y_pos, BoldFont);
            x_pos  = text_field_width;
            DrawText(LabelInfo.ExpiryDate, x_pos, y_pos, BoldFont);
            
            // 7th line
            y_pos += y_pos_step_2;
            x_pos  = left_margin;
            DrawText(CommentFieldName, x_pos, y_pos, NormalFont);
            x_pos  = text_field_width;
            // This row has nothing in the right column, so the comment may use all the width from
            // the value column to the right margin.
            DrawText(LabelInfo.Comment, x_pos, y_pos, NormalFont, LabelWidth - text_field_width - left_margin);

            // 8th line
            y_pos += y_pos_step_1;
            x_pos  = left_margin;
            // Third rule at y 207, which is 180.75 + 26.25. The address starts at 209.25 in
            // SmallFont.
            DrawHorizentalLine(x_pos, y_pos, text_width, LineWidth);
            y_pos += y_spacing;
            x_pos  = left_margin;
            DrawText(LabelInfo.Address, x_pos, y_pos, SmallFont, LabelWidth - left_margin);

            // Returns the inherited VisualRootElement rather than MainCanvas, which all the
            // drawing above went into.
            return VisualRootElement;
        }


        /// <summary>
        /// Left captions whose values start at text_field_width, so expiry and comment are
        /// included. The result sets text_field_width.
        /// </summary>
        private double MeasureBatchFieldColumn()
        {
            List<string> strings =
            [
                 BatchFieldName,
                 ProducerFieldName,
                 TestIdFieldName,
                 CorrectionFactorFieldName,
                 ExpiryDateFieldName,
                 CommentFieldName,
            ];

            return MeasureText(strings, BoldFont);
        }


        /// <summary>
        /// Right captions that start at text_area_width. "identified:" is left out, because its row
        /// is checked separately through identified_field_width.
        /// </summary>
        private double MeasureCasNumberFieldColumn()
        {
            List<string> strings =
            [
                 CasNumberFieldName,
                 ReferenceQuantityFieldName,
            ];

            return MeasureText(strings, NormalFont);
        }


        /// <summary>
        /// Right-aligned values. Including Identified means a long identified value also pushes the
        /// right column left and narrows the left values.
        /// </summary>
        private double MeasureCasNumberEntryColumn()
        {
            List<string> strings =
            [
                 LabelInfo.CasNumber,
                 LabelInfo.ReferenceQuantity,
                 LabelInfo.Identified,
            ];

            return MeasureText(strings, NormalFont);
        }


        /// <summary>
        /// Writes the embedded Logo.png resource to a PNG in the temp directory, named after the
        /// concrete type, so every call overwrites the same file. It then adds a GraphicsImage that
        /// refers to that file and is sized size by size at the given point.
        /// </summary>
        private void DrawLogo(double x_pos, double y_pos, double size)
        {
            string tmp_dir   = Path.GetTempPath();
            string temp_file = Path.Combine(tmp_dir, GetType().Name + "_apo_ident__label_printer_logo.png");

            try
            {
                string logo_resource = "Obrinex.ApoIdentCore.Reporting.LabelPrint.Logo.png";
                using Stream logo = Assembly.GetExecutingAssembly().GetManifestResourceStream(logo_resource);
                new Bitmap(logo).Save(temp_file, ImageFileType.PNG);
                GraphicsImage image = new()
                {
                    FileName = temp_file,
                };

                image.Coordinates.X      = x_pos;
                image.Coordinates.Y      = y_pos;
                image.Coordinates.Width  = size;
                image.Coordinates.Height = size;

                MainCanvas.Children.Add(image);
            }
            catch (Exception e)
            {
                // Any exception while reading the resource, saving the file or adding the image is
                // only written to the console, and the label is still built without the logo.
                Console.WriteLine("Label printer cannot load logo from file {0}: {1}", temp_file, e.Message);
            }
        }


        private string BatchFieldName
        {
            get
            {
                // The captions are fixed English strings and are not passed through the catalog.
                return "Batch:";
            }
        }


        private string ProducerFieldName
        {
            get
            {
                return "Producer:";
            }
        }


        private string CasNumberFieldName
        {
            get
            {
                return "CAS Number:";
            }
        }


        private string ReferenceQuantityFieldName
        {
            get
            {
                return "Quantity:";
            }
        }


        private string CorrectionFactorFieldName
        {
            get
            {
                return "Corr fac:";
            }
        }


        private string TestIdFieldName
        {
            get
            {
                return "Test:";
            }
        }


        private string DateFieldName
        {
            get
            {
                return "on:";
            }
        }


        private string IdentifiedFieldName
        {
            get
            {
                return "identified:";
            }
        }


        private string ExpiryDateFieldName
        {
            get
            {
                return "Expiry date:";
            }
        }


        private string CommentFieldName
        {
            get
            {
                return "Comment:";
            }
        }
    }
}
