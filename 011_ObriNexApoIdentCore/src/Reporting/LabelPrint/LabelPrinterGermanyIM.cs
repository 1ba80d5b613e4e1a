/*
 * Builds the Germany IM label row by row, using fixed captions and one switch,
 * LabelInfo.UseBakMarking. When the switch is set, the third data row shows the BAK marking on the
 * left and the correction factor right-aligned; otherwise only the correction factor appears on
 * the left. The measure helpers read the same switch and add or drop captions and values, so the
 * column positions match the row actually drawn. rightColumnX is also pulled left when the
 * identified row needs room. DrawLogo adds the embedded logo via a temp file, and
 * VisualRootElement is returned.
 */
namespace Obrinex.ApoIdentCore.Reporting.LabelPrint
{
    using Obrinex.ApoIdentCommon.ApoConfig;
    using Obrinex.Common;
    using Obrinex.GtkExtensions.Compiler;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Versioning;


    /// <summary>
    /// Label printing for Germany IM (<see href="https://de.wikipedia.org/wiki/Apothekenbetriebsordnung"/>)
    /// </summary>
    [SupportedOSPlatform("windows")]
    public sealed class LabelPrinterGermanyIM : LabelPrinter
    {
        /// <summary>
        /// Passes the settings to the base class; all layout is computed per call.
        /// </summary>
        public LabelPrinterGermanyIM(LabelPrinterSettings settings)
            : base(settings)
        {
        }


        #pragma warning disable CA1822
        /// <summary>
        /// Captions are fixed strings; they are measured as well as drawn, so editing one moves the
        /// columns.
        /// </summary>
        private string BatchFieldName => "Charge:";
        private string ProducerFieldName => "Hersteller:";
        private string BakFieldName => "BAK:";
        private string CasNumber => "PZN:";
        private string ReferenceQuantityFieldName => "Menge:";
        private string CorrectionFactorFieldName => "f (NRF):";
        private string TestIdFieldName => "Prüfung:";
        private string DateFieldName => "am:";
        private string IdentifiedFieldName => "entspricht:";
        private string ExpiryDateFieldName => "Verwendbar bis:";
        private string CommentFieldName => "Bemerkung:";
        #pragma warning restore CA1822


        protected override GraphicsObject CreateLabelGraphics(GraphicsRectangle area, GenericGraphicCompiler compiler)
        {
            // Stored before the Compiler.MeasureText calls that size the columns.
            Compiler = compiler;
            CalcSheetPosition(area);

            DrawBackground();

            // Must precede DrawLogo, which adds to MainCanvas.
            CreateMainCanvas(area);

            // With FontSize 15, the spacings below come to 26.25, 2.25 and 22.5.
            FontSize = 15;
            SmallFontSize = 12;
            LineWidth = 1;

            // Serves both as the margin on each side and as the gap between columns.
            double itemSpacing = 5;

            var y_pos = 0.0;
            var x_pos = itemSpacing;

            // one extra ItemSpacing per non overflowing column below (e.g. "Analyte:") ensures equal distances between columns
            double leftColumnX = itemSpacing + MeasureBatchFieldColumn() + itemSpacing;
            // Worked example: LabelWidth 400, value width 70, caption width 50 gives 400 - 70 - 10
            // - 50 = 270.
            double rightColumnX = LabelWidth - MeasureCasNumberEntryColumn() - itemSpacing - itemSpacing - MeasureCasNumberFieldColumn();

            // The identified caption is not in MeasureCasNumberFieldColumn, so its row is checked
            // here.
            var identifiedWidth = Compiler.MeasureText(LabelInfo.Identified, NormalFont).Width +
                Compiler.MeasureText(IdentifiedFieldName, NormalFont).Width;

            // Worked example: value 60 plus caption 80 on a 400-wide label gives 400 - 140 - 10 =
            // 250. Because 250 is below 270, rightColumnX becomes 250.
            identifiedWidth = LabelWidth - identifiedWidth - itemSpacing - itemSpacing;
            if (identifiedWidth < rightColumnX)
                rightColumnX = identifiedWidth;

            // Uses the clamped rightColumnX: with leftColumnX 90, 250 - 90 - 5 = 155.
            var columnThreshold = rightColumnX - leftColumnX - itemSpacing;

            var totalLength = LabelWidth - 2.0 * itemSpacing;

            var logoSize = 60.0;

            var tableLineSpace = 1.75 * FontSize;
            var halfTableLineSpace = 0.15 * FontSize;
            var smallTableLineSpace = 1.5 * FontSize;

            //
            // logo + substance
            //

            y_pos = 0.0;
            x_pos = itemSpacing;

            DrawLogo(x_pos + 5.0, y_pos + 5.0, logoSize);

            // Places the substance line at 60 - 30 = 30 with FontSize 15.
            y_pos = logoSize - 2.0 * FontSize;
            x_pos = leftColumnX;

            DrawText(LabelInfo.Substance, x_pos, y_pos, NormalFont, LabelWidth - leftColumnX - itemSpacing);

            y_pos = logoSize;
            x_pos = itemSpacing;

            // Ends the header band at y = 60.
            DrawHorizentalLine(x_pos, y_pos, totalLength, LineWidth);

            //
            // batch | cas number
            //

            y_pos += halfTableLineSpace;
            x_pos = itemSpacing;

            DrawText(BatchFieldName, x_pos, y_pos, NormalFont);

            x_pos = leftColumnX;
            // Capped at columnThreshold to stay clear of the caption at rightColumnX.
            DrawText(LabelInfo.Batch, x_pos, y_pos, NormalFont, columnThreshold);

            x_pos = rightColumnX;
            DrawText(CasNumber, x_pos, y_pos, NormalFont);

            // Right-aligned: a 40-wide value on a 400-wide label starts at 355.
            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.CasNumber, NormalFont).Width;
            DrawText(LabelInfo.CasNumber, x_pos, y_pos, NormalFont);

            //
            // producer | quantity
            //

            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            DrawText(ProducerFieldName, x_pos, y_pos, NormalFont);

            x_pos = leftColumnX;
            // Capped like the batch value.
            DrawText(LabelInfo.Producer, x_pos, y_pos, NormalFont, columnThreshold);

            x_pos = rightColumnX;
            DrawText(ReferenceQuantityFieldName, x_pos, y_pos, NormalFont);

            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.ReferenceQuantity, NormalFont).Width;
            DrawText(LabelInfo.ReferenceQuantity, x_pos, y_pos, NormalFont);

            //
            // BAK | NRF or just NRF
            //
            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            // Must agree with the same test in all three measure helpers, or the right-aligned
            // factor may not fit the measured columns.
            if (LabelInfo.UseBakMarking)
            {
                DrawText(BakFieldName, x_pos, y_pos, NormalFont);

                x_pos = leftColumnX;
                // BAK marking takes the left slot, capped like the other left values.
                DrawText(LabelInfo.BAKMarking, x_pos, y_pos, NormalFont, columnThreshold);

                x_pos = rightColumnX;
                DrawText(CorrectionFactorFieldName, x_pos, y_pos, NormalFont);

                // In this mode the correction factor is right-aligned, and its value and caption
                // widths were included in the right-column measurements.
                x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.CorrectionFactor, NormalFont).Width;
                DrawText(LabelInfo.CorrectionFactor, x_pos, y_pos, NormalFont);
            }
            else
            {
                // Without BAK marking, the factor caption sits in the left column and its value at
                // leftColumnX.
                DrawText(CorrectionFactorFieldName, x_pos, y_pos, NormalFont);

                x_pos = leftColumnX;
                DrawText(LabelInfo.CorrectionFactor, x_pos, y_pos, NormalFont, columnThreshold);
            }

            // The full table line before the rule leaves more room than the 22.5 between rows.
            y_pos += tableLineSpace;
            x_pos = itemSpacing;

            //
            // Test id | date
            //

            DrawHorizentalLine(x_pos, y_pos, totalLength, LineWidth);

            y_pos += halfTableLineSpace;
            x_pos = itemSpacing;

            DrawText(TestIdFieldName, x_pos, y_pos, NormalFont);

            x_pos = leftColumnX;
            // Drawn without a width limit.
            DrawText(LabelInfo.TestId, x_pos, y_pos, NormalFont);

            x_pos = rightColumnX;
            DrawText(DateFieldName, x_pos, y_pos, NormalFont);

            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.Date, NormalFont).Width + itemSpacing;
            DrawText(LabelInfo.Date, x_pos, y_pos, NormalFont);

            //
            // expiry date | identified (as)
            //

            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            // Caption and value are bold.
            DrawText(ExpiryDateFieldName, x_pos, y_pos, BoldFont);

            // The value follows its own caption plus one gap instead of starting at leftColumnX,
            // so ExpiryDateFieldName is not part of MeasureBatchFieldColumn.
            x_pos += Compiler.MeasureText(ExpiryDateFieldName, BoldFont).Width + itemSpacing;
            DrawText(LabelInfo.ExpiryDate, x_pos, y_pos, BoldFont);

            x_pos = rightColumnX;
            DrawText(IdentifiedFieldName, x_pos, y_pos, NormalFont);

            // Right-aligned to the margin; its width is part of both MeasureCasNumberEntryColumn
            // and the clamp above.
            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.Identified, NormalFont).Width;
            DrawText(LabelInfo.Identified, x_pos, y_pos, NormalFont);

            //
            // Comment
            //

            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            DrawText(CommentFieldName, x_pos, y_pos, NormalFont);

            // The comment value starts right after its caption and may fill the width to the
            // margin.
            x_pos += Compiler.MeasureText(CommentFieldName, NormalFont).Width + itemSpacing;
            DrawText(LabelInfo.Comment, x_pos, y_pos, NormalFont, LabelWidth - x_pos - itemSpacing);

            y_pos += tableLineSpace;
            x_pos = itemSpacing;

            DrawHorizentalLine(x_pos, y_pos, totalLength, LineWidth);

            y_pos += halfTableLineSpace;

            //
            // address footer
            //
            x_pos = itemSpacing;

            // From itemSpacing, a width of LabelWidth - itemSpacing reaches the label's right
            // edge.
            DrawText(LabelInfo.Address, x_pos, y_pos, SmallFont, LabelWidth - itemSpacing);

            return VisualRootElement;
        }


        // Measure the width of the batch field column items which typically
        // overflow the column. Used to right align after the lefthand column
        // to align the column righthand border (stretchable entry column).
        private double MeasureBatchFieldColumn()
        {
            // The fourth entry is whichever caption opens the third row: BAK when UseBakMarking is
            // set, otherwise the correction factor caption.
            var strings = new List<string>() {
                BatchFieldName,
                ProducerFieldName,
                TestIdFieldName,
                LabelInfo.UseBakMarking ? BakFieldName : CorrectionFactorFieldName
            };

            return MeasureText(strings, NormalFont);
        }


        // Measure the width of the CAS number field column items which
        // typically overflow the column. Used to right align after the
        // stretchable entry column (to align the columns).
        private double MeasureCasNumberFieldColumn()
        {
            var strings = new List<string>() {
                CasNumber,
                ReferenceQuantityFieldName
            };

            if (LabelInfo.UseBakMarking)
            {
                // Only in BAK mode does the correction factor caption move to rightColumnX, so
                // only then does it count here.
                strings.Add(CorrectionFactorFieldName);
            }

            return MeasureText(strings, NormalFont);
        }


        // Measure the width of the CAS number entry column items which
        // typically overflow the column. Used to right align after the
        // stretchable entry column (to align the column).
        private double MeasureCasNumberEntryColumn()
        {
            // Measures values, so rightColumnX moves with each label's data.
            var strings = new List<string>() {
                LabelInfo.CasNumber,
                LabelInfo.ReferenceQuantity,
                LabelInfo.Identified
            };

            if (LabelInfo.UseBakMarking)
            {
                // Likewise, the correction factor value is right-aligned only in BAK mode.
                strings.Add(LabelInfo.CorrectionFactor);
            }

            return MeasureText(strings, NormalFont);
        }


        private void DrawLogo(double x_pos, double y_pos, double size)
        {
            string file = Path.GetTempPath();
            // Per-class file name in the temp directory.
            file = Path.Combine(file, GetType().Name + "_apo_ident__label_printer_logo.png");

            try
            {
                var source = "Obrinex.ApoIdentCore.Reporting.LabelPrint.Logo.png";

                // Any failure while reading, converting or saving jumps to the catch, and the
                // label is built without a logo.
                using (var str = Assembly.GetExecutingAssembly().GetManifestResourceStream(source))
                {
                    var bitmap = new Bitmap(str);
                    bitmap.Save(file, ImageFileType.PNG);
                }

                // The image points at the saved file by path, so the save must come first.
                var logo = new GraphicsImage()
                {
                    FileName = file
                };

                logo.Coordinates.X = x_pos;
                logo.Coordinates.Y = y_pos;
                logo.Coordinates.Width = size;
                logo.Coordinates.Height = size;
                MainCanvas.Children.Add(logo);
            }
            catch (Exception e)
            {
                // Logs path and exception to the console; nothing is rethrown.
                Console.WriteLine("Label printer cannot load logo from file {0}: {1}", file, e);
            }
        }
    }
}
