/*
 * Builds the QM variant of the label. It keeps the IM layout's logo line, three rules and bottom
 * address, but its rows differ: a content row with THC and CBD values, a test row whose date is
 * right-aligned in the right column, and expiry and comment values placed straight after their own
 * captions. The LabelPrinter base calls CreateLabelGraphics, which stores the compiler and runs
 * the inherited sheet, background and canvas steps. It then derives the column edges from the
 * measure helpers and draws row by row. DrawLogo adds the embedded logo through a temporary PNG.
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
    /// Usa testing label printer
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public sealed class LabelPrinterUsaQM : LabelPrinter
    {
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name='settings'>label printer settings</param>
        public LabelPrinterUsaQM(LabelPrinterSettings settings)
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
            // Assigned first, because the layout below measures texts through Compiler.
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
            // Left values start at text_field_width (5 + 90 + 5 = 100 for a caption column of 90).
            // Right captions start at text_area_width, and right values end at the right margin;
            // for example 480 - 80 - 5 - 5 - 85 = 305.
            double text_field_width  = left_margin + MeasureBatchFieldColumn() + field_column_spacing;
            double text_area_width   = LabelWidth - MeasureCasNumberEntryColumn() - left_margin - field_column_spacing - MeasureCasNumberFieldColumn();
            double text_width        = LabelWidth - 2.0 * left_margin;
            double logo_height       = 60.0;
            double text_width_full   = LabelWidth - left_margin - text_field_width;
            // Left values in shared rows stop field_column_spacing before the right column: 305 -
            // 100 - 5 = 200 in the example above.
            double text_width_narrow = text_area_width - text_field_width - field_column_spacing;
            // At font size 15 the steps are 26.25 before a rule, 22.5 between plain rows and 2.25
            // below each rule.
            double y_pos_step_1      = 1.75 * FontSize;
            double y_spacing         = 0.15 * FontSize;
            double y_pos_step_2      = 1.5  * FontSize;

            // first line: logo & product name
            y_pos  = 0.0;
            x_pos  = left_margin;
            // The logo is a 60 by 60 square at (10, 5). The substance text sits beside it at y =
            // 60 - 30 = 30 and may run to the right margin.
            DrawLogo(x_pos + alignment_offset, y_pos + alignment_offset, logo_height);
            y_pos  = logo_height - 2.0 * FontSize;
            x_pos  = text_field_width;
            string text = LabelInfo.Substance;
            DrawText(text, x_pos, y_pos, NormalFont, text_width_full);

            // 2nd line
            y_pos  = logo_height;
            x_pos  = left_margin;
            // First rule at y 60. The following rows fall at 62.25, 84.75 and 107.25.
            DrawHorizentalLine(x_pos, y_pos, text_width, LineWidth);
            y_pos += y_spacing;
            x_pos  = left_margin;
            DrawText(BatchFieldName, x_pos, y_pos, NormalFont);
            x_pos  = text_field_width;
            DrawText(LabelInfo.Batch, x_pos, y_pos, NormalFont, text_width_narrow);
            x_pos  = text_area_width;
            DrawText(CasNumberFieldName, x_pos, y_pos, NormalFont);
            // Right-aligned: the value's measured width is subtracted from the right margin.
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
            // The THC and CBD values are joined into one string. It gets all the width from the
            // value column to the right margin, because this row has nothing in the right column.
            DrawText(ContentFieldName, x_pos, y_pos, NormalFont);
            x_pos  = text_field_width;
            text   = "THC: " + LabelInfo.THCContent + "   CBD: " + LabelInfo.CBDContent;
            DrawText(text, x_pos, y_pos, NormalFont, LabelWidth - x_pos - left_margin);

            // 5th line
            y_pos += y_pos_step_1;
            x_pos  = left_margin;
            DrawHorizentalLine(x_pos, y_pos, text_width, LineWidth);
            y_pos += y_spacing;
            x_pos  = left_margin;
            DrawText(TestIdFieldName, x_pos, y_pos, NormalFont);
            x_pos  = text_field_width;
            DrawText(LabelInfo.TestId, x_pos, y_pos, NormalFont);
            // The date caption uses the right caption column and the date is right-aligned. For
            // that reason both appear in the right-hand measure lists.
            x_pos  = text_area_width;
            DrawText(DateFieldName, x_pos, y_pos, NormalFont);
            x_pos  = LabelWidth - left_margin - Compiler.MeasureText(LabelInfo.Date, NormalFont).Width;
            DrawText(LabelInfo.Date, x_pos, y_pos, NormalFont);

            // 6th line
            y_pos += y_pos_step_2;
            x_pos  = left_margin;
            DrawText(ExpiryDateFieldName, x_pos, y_pos, BoldFont);
            // The expiry value follows its bold caption at the caption's measured width plus
            // spacing instead of at text_field_width, which is why this caption is not part of
            // MeasureBatchFieldColumn.
            x_pos += Compiler.MeasureText(ExpiryDateFieldName, BoldFont).Width + field_column_spacing;
            DrawText(LabelInfo.ExpiryDate, x_pos, y_pos, BoldFont);

            // 7th line
            y_pos += y_pos_step_2;
            x_pos  = left_margin;
            DrawText(CommentFieldName, x_pos, y_pos, NormalFont);
            // The comment follows its caption the same way. Its width limit is whatever remains
            // from there to the right margin.
            x_pos += Compiler.MeasureText(CommentFieldName, NormalFont).Width + field_column_spacing;
            DrawText(LabelInfo.Comment, x_pos, y_pos, NormalFont, LabelWidth - x_pos - left_margin);

            // 8th line
            y_pos += y_pos_step_1;
            x_pos  = left_margin;
            // Third rule at y 207, after rows at 135.75, 158.25 and 180.75. The address starts at
            // 209.25 in SmallFont.
            DrawHorizentalLine(x_pos, y_pos, text_width, LineWidth);
            y_pos += y_spacing;
            x_pos  = left_margin;
            DrawText(LabelInfo.Address, x_pos, y_pos, SmallFont, LabelWidth - left_margin);

            // Returns the inherited VisualRootElement, not MainCanvas.
            return VisualRootElement;
        }


        /// <summary>
        /// Measured in NormalFont because every caption listed here is drawn in NormalFont, and the
        /// result sets text_field_width.
        /// </summary>
        private double MeasureBatchFieldColumn()
        {
            List<string> strings =
            [
                 BatchFieldName,
                 ProducerFieldName,
                 TestIdFieldName,
                 ContentFieldName,
            ];

            return MeasureText(strings, NormalFont);
        }


        /// <summary>
        /// Captions that start at text_area_width, including the date caption of the test row.
        /// </summary>
        private double MeasureCasNumberFieldColumn()
        {
            List<string> strings =
            [
                 CasNumberFieldName,
                 ReferenceQuantityFieldName,
                 DateFieldName,
            ];

            return MeasureText(strings, NormalFont);
        }


        /// <summary>
        /// Right-aligned values. A long date also moves the right column left and narrows the left
        /// values.
        /// </summary>
        private double MeasureCasNumberEntryColumn()
        {
            List<string> strings =
            [
                 LabelInfo.CasNumber,
                 LabelInfo.ReferenceQuantity,
                 LabelInfo.Date,
            ];

            return MeasureText(strings, NormalFont);
        }


        /// <summary>
        /// Writes the embedded PNG to a temp file that starts with the concrete type's name, so it
        /// differs from the IM printer's file. It then adds a size by size GraphicsImage that
        /// refers to that file.
        /// </summary>
        private void DrawLogo(double x_position, double y_position, double size)
        {
            string temp_file = Path.Combine(Path.GetTempPath(), GetType().Name + "_apo_ident__label_printer_logo.png");

            try
            {
                string logo_resource = "Obrinex.ApoIdentCore.Reporting.LabelPrint.Logo.png";
                using Stream logo = Assembly.GetExecutingAssembly().GetManifestResourceStream(logo_resource);
                new Bitmap(logo).Save(temp_file, ImageFileType.PNG);

                GraphicsImage image = new GraphicsImage()
                {
                    FileName = temp_file,
                };

                image.Coordinates.X      = x_position;
                image.Coordinates.Y      = y_position;
                image.Coordinates.Width  = size;
                image.Coordinates.Height = size;

                MainCanvas.Children.Add(image);
            }
            catch (Exception e)
            {
                // Any exception is only logged to the console, and the label is built without the
                // logo.
                Console.WriteLine("Label printer cannot load logo from file {0}: {1}", temp_file, e.Message);
            }
        }


        private string BatchFieldName
        {
            get
            {
                // Fixed English captions, not passed through the catalog.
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


        private string ContentFieldName
        {
            get
            {
                return "Content:";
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
