/*
 * Builds the Brazil IM label row by row on the base class's main canvas, with every caption
 * fetched through Catalog.GetString on each access. Before drawing, CreateLabelGraphics fixes
 * leftColumnX from the left captions, and rightColumnX from the right-hand values and captions. It
 * then moves rightColumnX further left if the identified row needs more room. Rows are placed by
 * advancing y_pos, with rules around the data block and the address footer drawn last. DrawLogo
 * places the embedded logo via a temp file.
 */
namespace Obrinex.ApoIdentCore.Reporting.LabelPrint
{
    using Obrinex.ApoIdentCommon.ApoConfig;
    using Obrinex.Common;
    using Obrinex.GtkExtensions.Compiler;

    using Obrinex.Unix;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Runtime.Versioning;


    /// <summary>
    /// Label printing for Brazil IM
    /// </summary>
    [SupportedOSPlatform("windows")]
    public sealed class LabelPrinterBrazilIM : LabelPrinter
    {
        /// <summary>
        /// Passes the settings to the base class; layout is computed per call in
        /// CreateLabelGraphics.
        /// </summary>
        public LabelPrinterBrazilIM(LabelPrinterSettings settings)
            : base(settings)
        {
        }


        #pragma warning disable CA1822 
        /// <summary>
        /// Each access returns the catalog's translation, and that translated text is what gets
        /// measured, so column positions follow the active language. The longer keys are passed
        /// exactly as they stand.
        /// </summary>
        private string BatchFieldName => Catalog.GetString("Batch:");
        private string DistributorFieldName => Catalog.GetString("Supplier:");
        private string CasNumberFieldName => Catalog.GetString("CAS Number:");
        private string ReferenceQuantityFieldName => Catalog.GetString("Quantity:");
        private string CorrectionFactorFieldName => Catalog.GetString("Correction factor (shortest abbreviation):");
        private string TestIdFieldName => Catalog.GetString("Test ID (shortest abbreviation):");
        private string DateFieldName => Catalog.GetString("on:");
        private string IdentifiedFieldName => Catalog.GetString("Identified:");
        private string ExpiryDateFieldName => Catalog.GetString("Expiry date (shortest abbreviation):");
        private string CommentFieldName => Catalog.GetString("Comment:");
        #pragma warning restore CA1822

        protected override GraphicsObject CreateLabelGraphics(GraphicsRectangle area, GenericGraphicCompiler compiler)
        {
            // Stored before the Compiler.MeasureText calls below.
            Compiler = compiler;
            CalcSheetPosition(area);

            DrawBackground();

            // Must come before DrawLogo, which adds to MainCanvas.
            CreateMainCanvas(area);

            // With FontSize 15, the spacings below come to 26.25, 2.25 and 22.5.
            FontSize      = 15;
            SmallFontSize = 12;
            LineWidth     = 1;

            double itemSpacing = 5;

            var y_pos = 0.0;
            var x_pos = itemSpacing;

            // one extra ItemSpacing per non overflowing column below (e.g. "Analyte:") ensures equal distances between columns
            double leftColumnX = itemSpacing + MeasureBatchFieldColumn() + itemSpacing;
            // Worked example: LabelWidth 400, value width 70, caption width 50 gives 400 - 70 - 10
            // - 50 = 270.
            double rightColumnX = LabelWidth - MeasureCasNumberEntryColumn() - itemSpacing - itemSpacing - MeasureCasNumberFieldColumn();

            // Measured separately because the identified caption is not part of
            // MeasureCasNumberFieldColumn.
            var identifiedWidth = Compiler.MeasureText(LabelInfo.Identified, NormalFont).Width +
                Compiler.MeasureText(IdentifiedFieldName, NormalFont).Width;

            // Worked example: with LabelWidth 400, value 60 and caption 80, 400 - 140 - 10 = 250.
            // Since 250 is below a rightColumnX of 270, the right column moves to 250 and every
            // right-hand caption shifts with it.
            identifiedWidth = LabelWidth - identifiedWidth - itemSpacing - itemSpacing;
            if (identifiedWidth < rightColumnX)
                rightColumnX = identifiedWidth;

            // Computed after the clamp, so it shrinks along with it: 250 - 90 - 5 = 155 when
            // leftColumnX is 90.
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

            // Places the substance line at 60 - 30 = 30 with FontSize 15, beside the logo area.
            y_pos = logoSize - 2.0 * FontSize;
            x_pos = leftColumnX;

            DrawText(LabelInfo.Substance, x_pos, y_pos, NormalFont, LabelWidth - leftColumnX - itemSpacing);

            y_pos = logoSize;
            x_pos = itemSpacing;

            // Closes the 60-high header band.
            DrawHorizentalLine(x_pos, y_pos, totalLength, LineWidth);

            //
            // batch | CAS number
            //

            y_pos += halfTableLineSpace;
            x_pos = itemSpacing;

            DrawText(BatchFieldName, x_pos, y_pos, NormalFont);

            x_pos = leftColumnX;
            // Capped so a long batch stops one gap before the caption at rightColumnX.
            DrawText(LabelInfo.Batch, x_pos, y_pos, NormalFont, columnThreshold);

            x_pos = rightColumnX;
            DrawText(CasNumberFieldName, x_pos, y_pos, NormalFont);

            // Right-aligned to the margin: a 40-wide value on a 400-wide label starts at 355.
            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.CasNumber, NormalFont).Width;
            DrawText(LabelInfo.CasNumber, x_pos, y_pos, NormalFont);

            //
            // producer | quantity
            //

            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            DrawText(DistributorFieldName, x_pos, y_pos, NormalFont);

            x_pos = leftColumnX;
            // Distributor value under the supplier caption, capped like the batch.
            DrawText(LabelInfo.Distributor, x_pos, y_pos, NormalFont, columnThreshold);

            x_pos = rightColumnX;
            DrawText(ReferenceQuantityFieldName, x_pos, y_pos, NormalFont);

            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.ReferenceQuantity, NormalFont).Width;
            DrawText(LabelInfo.ReferenceQuantity, x_pos, y_pos, NormalFont);

            //
            // correction factor (and analyte)
            //
            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            DrawText(CorrectionFactorFieldName, x_pos, y_pos, NormalFont);

            x_pos = leftColumnX;
            // This row has no right-hand entry, yet the value is still capped at columnThreshold.
            DrawText(LabelInfo.CorrectionFactor, x_pos, y_pos, NormalFont, columnThreshold);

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

            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.Date, NormalFont).Width;
            DrawText(LabelInfo.Date, x_pos, y_pos, NormalFont);

            //
            // expiry date | identified (as)
            //

            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            DrawText(ExpiryDateFieldName, x_pos, y_pos, BoldFont);

            x_pos = leftColumnX;
            // Expiry caption and value are both bold, and the value is aligned with the other left
            // values at leftColumnX, which is why ExpiryDateFieldName is in
            // MeasureBatchFieldColumn.
            DrawText(LabelInfo.ExpiryDate, x_pos, y_pos, BoldFont);

            x_pos = rightColumnX;
            DrawText(IdentifiedFieldName, x_pos, y_pos, NormalFont);

            // Right-aligned; its width was already counted in the rightColumnX clamp, so the
            // caption at rightColumnX fits before it.
            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.Identified, NormalFont).Width;
            DrawText(LabelInfo.Identified, x_pos, y_pos, NormalFont);

            //
            // Comment
            //

            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            DrawText(CommentFieldName, x_pos, y_pos, NormalFont);

            x_pos = leftColumnX;
            // Starts at leftColumnX and may use all width to the right margin.
            DrawText(LabelInfo.Comment, x_pos, y_pos, NormalFont, LabelWidth - x_pos - itemSpacing);

            y_pos += tableLineSpace;
            x_pos = itemSpacing;

            DrawHorizentalLine(x_pos, y_pos, totalLength, LineWidth);

            y_pos += halfTableLineSpace;

            //
            // address footer
            //
            x_pos = itemSpacing;

            // From itemSpacing, a width of LabelWidth - itemSpacing ends at the label's right
            // edge.
            DrawText(LabelInfo.Address, x_pos, y_pos, SmallFont, LabelWidth - itemSpacing);

            return VisualRootElement;
        }


        // Measure the width of the batch field column items which typically
        // overflow the column. Used to right align after the lefthand column
        // to align the column righthand border (stretchable entry column).
        private double MeasureBatchFieldColumn()
        {
            // Lists every left caption whose value starts at leftColumnX, including expiry and
            // comment. The list is measured in BoldFont, the font the expiry caption is drawn in.
            var strings = new List<string>() {
                BatchFieldName,
                DistributorFieldName,
                TestIdFieldName,
                CorrectionFactorFieldName,
                ExpiryDateFieldName,
                CommentFieldName,
            };

            return MeasureText(strings, BoldFont);
        }


        // Measure the width of the CAS number field column items which
        // typically overflow the column. Used to right align after the
        // stretchable entry column (to align the columns).
        private double MeasureCasNumberFieldColumn()
        {
            // The identified caption is handled in CreateLabelGraphics and the date caption is not
            // listed, so only these two shape rightColumnX here.
            var strings = new List<string>() {
                CasNumberFieldName,
                ReferenceQuantityFieldName
            };

            return MeasureText(strings, NormalFont);
        }


        // Measure the width of the CAS number entry column items which
        // typically overflow the column. Used to right align after the
        // stretchable entry column (to align the column).
        private double MeasureCasNumberEntryColumn()
        {
            // Includes the identified value, so it counts both here and in the later clamp.
            var strings = new List<string>() {
                LabelInfo.CasNumber,
                LabelInfo.ReferenceQuantity,
                LabelInfo.Identified
            };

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

                // Any failure while reading, converting or saving ends in the catch, and the label
                // is drawn without a logo.
                using (var str = Assembly.GetExecutingAssembly().GetManifestResourceStream(source))
                {
                    var bitmap = new Bitmap(str);
                    bitmap.Save(file, ImageFileType.PNG);
                }

                var logo = new GraphicsImage();
                logo.FileName = file;

                logo.Coordinates.X = x_pos;
                logo.Coordinates.Y = y_pos;
                logo.Coordinates.Width = size;
                logo.Coordinates.Height = size;
                // Sized as a square of the given edge at the given offset.
                MainCanvas.Children.Add(logo);
            }
            catch (Exception e)
            {
                // Logs path and exception to the console; the caller sees no error.
                Console.WriteLine("Label printer cannot load logo from file {0}: {1}", file, e);
            }
        }
    }
}
