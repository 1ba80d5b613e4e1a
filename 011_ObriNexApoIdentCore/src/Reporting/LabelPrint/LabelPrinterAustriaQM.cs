/*
 * Builds the Austria QM label as a graphics tree by drawing a fixed sequence of rows, top to
 * bottom, onto the base class's main canvas. Before drawing, CreateLabelGraphics calls the three
 * Measure helpers to fix two x positions: where left-hand values start and where right-hand
 * captions start. Every two-column row reuses both positions. Each row is placed by advancing a
 * running y_pos by spacings derived from FontSize, with horizontal rules around the data block and
 * the address footer drawn last. DrawLogo copies the embedded logo into a temp file and adds it to
 * MainCanvas as an image.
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
    /// Label printing for Austria QM
    /// </summary>
    [SupportedOSPlatform("windows")]
    public sealed class LabelPrinterAustriaQM : LabelPrinter
    {
        /// <summary>
        /// Passes the settings straight to the base class; all layout values are computed inside
        /// CreateLabelGraphics.
        /// </summary>
        public LabelPrinterAustriaQM(LabelPrinterSettings settings)
            : base(settings)
        {
        }


        #pragma warning disable CA1822
        /// <summary>
        /// Captions are fixed strings used both for drawing and for the column measurements, so
        /// editing one shifts the column positions of every row.
        /// </summary>
        private string BatchFieldName => "Charge:";
        private string ProducerFieldName => "Hersteller:";
        private string CasNumberFieldName => "PZN:";
        private string ReferenceQuantityFieldName => "Menge:";
        private string ContentFieldName => "Gehalt:";
        private string TestIdFieldName => "Prüfung:";
        private string DateFieldName => "am:";
        private string ExpiryDateFieldName => "Verwendbar bis:";
        private string CommentFieldName => "Bemerkung:";
        #pragma warning restore CA1822


        protected override GraphicsObject CreateLabelGraphics(GraphicsRectangle area, GenericGraphicCompiler compiler)
        {
            // Stored before any measuring, because the right-aligned positions below call
            // Compiler.MeasureText.
            Compiler = compiler;
            CalcSheetPosition(area);

            DrawBackground();

            // Must run before DrawLogo, which adds its image to MainCanvas.
            CreateMainCanvas(area);

            // With FontSize 15 the spacings below come to 26.25 for a full table line, 2.25 after
            // a rule and 22.5 between rows.
            FontSize = 15;
            SmallFontSize = 12;
            LineWidth = 1;

            // Serves both as the outer margin on each side and as the gap between columns.
            double itemSpacing = 5;

            var y_pos = 0.0;
            var x_pos = itemSpacing;

            // one extra itemSpacing per non overflowing column below (e.g. "Analyte:") ensures equal distances between columns
            double leftColumnX = itemSpacing + MeasureBatchFieldColumn() + itemSpacing;
            // Worked example: with LabelWidth 400, a measured value width of 70 and a caption
            // width of 50, x = 400 - 70 - 5 - 5 - 50 = 270, leaving room for caption, gap, value
            // and margin.
            double rightColumnX = LabelWidth - MeasureCasNumberEntryColumn() - itemSpacing - itemSpacing - MeasureCasNumberFieldColumn();

            // With leftColumnX 90 (5 + 80 + 5) and rightColumnX 270, the threshold is 270 - 90 - 5
            // = 175, so capped left values stop one gap short of the right captions.
            var columnThreshold = rightColumnX - leftColumnX - itemSpacing;

            // Rules run from margin to margin: 390 on a 400-wide label.
            var totalLength = LabelWidth - 2.0 * itemSpacing;

            // The logo size also sets the height of the header band, since the substance line and
            // the first rule are placed relative to it.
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

            // Puts the substance line two font sizes above the header's bottom edge: 60 - 30 = 30
            // with FontSize 15. The text starts at leftColumnX, not at the margin.
            y_pos = logoSize - 2.0 * FontSize;
            x_pos = leftColumnX;

            var s = LabelInfo.Substance;
            DrawText(s, x_pos, y_pos, NormalFont, LabelWidth - leftColumnX - itemSpacing);

            y_pos = logoSize;
            x_pos = itemSpacing;

            // Closes the header at y = logoSize.
            DrawHorizentalLine(x_pos, y_pos, totalLength, LineWidth);

            //
            // batch | cas number
            //

            y_pos += halfTableLineSpace;
            x_pos = itemSpacing;

            DrawText(BatchFieldName, x_pos, y_pos, NormalFont);

            x_pos = leftColumnX;
            // Capped at columnThreshold so a long batch stays clear of the caption drawn at
            // rightColumnX.
            DrawText(LabelInfo.Batch, x_pos, y_pos, NormalFont, columnThreshold);

            x_pos = rightColumnX;
            DrawText(CasNumberFieldName, x_pos, y_pos, NormalFont);

            // Right-aligned to the margin: a value 40 wide on a 400-wide label starts at 400 - 5 -
            // 40 = 355.
            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.CasNumber, NormalFont).Width;
            DrawText(LabelInfo.CasNumber, x_pos, y_pos, NormalFont);

            //
            // producer | reference quantity
            //

            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            DrawText(ProducerFieldName, x_pos, y_pos, NormalFont);

            x_pos = leftColumnX;
            DrawText(LabelInfo.Producer, x_pos, y_pos, NormalFont, columnThreshold);

            x_pos = rightColumnX;
            DrawText(ReferenceQuantityFieldName, x_pos, y_pos, NormalFont);

            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.ReferenceQuantity, NormalFont).Width;
            DrawText(LabelInfo.ReferenceQuantity, x_pos, y_pos, NormalFont);

            // THC and CBD

            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            DrawText(ContentFieldName, x_pos, y_pos, NormalFont);

            x_pos = leftColumnX;
            // THC and CBD share one line under the content caption; C# concatenates a null part as
            // an empty string, so a missing value still leaves its label text.
            s = "THC: " + LabelInfo.THCContent + "   CBD: " + LabelInfo.CBDContent;
            // This row has no right-hand column, so the text may run to the right margin.
            DrawText(s, x_pos, y_pos, NormalFont, LabelWidth - x_pos - itemSpacing);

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
            // Drawn without a width limit, unlike the batch and producer values.
            DrawText(LabelInfo.TestId, x_pos, y_pos, NormalFont);

            x_pos = rightColumnX;
            DrawText(DateFieldName, x_pos, y_pos, NormalFont);

            x_pos = LabelWidth - itemSpacing - Compiler.MeasureText(LabelInfo.Date, NormalFont).Width;
            DrawText(LabelInfo.Date, x_pos, y_pos, NormalFont);

            //
            // Expiry Date
            //

            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;
            DrawText(ExpiryDateFieldName, x_pos, y_pos, BoldFont);

            // The value follows its own caption plus one gap instead of starting at leftColumnX,
            // which is why this caption is not in MeasureBatchFieldColumn.
            x_pos += Compiler.MeasureText(ExpiryDateFieldName, BoldFont).Width + itemSpacing;
            DrawText(LabelInfo.ExpiryDate, x_pos, y_pos, BoldFont);

            // Comment

            y_pos += smallTableLineSpace;
            x_pos = itemSpacing;

            DrawText(CommentFieldName, x_pos, y_pos, NormalFont);

            x_pos += Compiler.MeasureText(CommentFieldName, NormalFont).Width + itemSpacing;
            // Starts right after its caption like the expiry date, and may take all remaining
            // width up to the margin.
            DrawText(LabelInfo.Comment, x_pos, y_pos, NormalFont, LabelWidth - x_pos - itemSpacing);

            y_pos += tableLineSpace;
            x_pos = itemSpacing;

            DrawHorizentalLine(x_pos, y_pos, totalLength, LineWidth);

            y_pos += halfTableLineSpace;

            //
            // address footer
            //
            x_pos = itemSpacing;

            // From a start at itemSpacing, a width of LabelWidth - itemSpacing reaches the label's
            // right edge.
            DrawText(LabelInfo.Address, x_pos, y_pos, SmallFont, LabelWidth - itemSpacing);

            return VisualRootElement;
        }


        // Measure the width of the batch field column items which typically
        // overflow the column. Used to right align after the lefthand column
        // to align the column righthand border (stretchable entry column).
        private double MeasureBatchFieldColumn()
        {
            // Lists the captions whose values start at leftColumnX; the expiry and comment
            // captions are left out because their values follow the caption directly.
            var strings = new List<string>() {
                BatchFieldName,
                ProducerFieldName,
                TestIdFieldName,
                ContentFieldName,
            };

            return MeasureText(strings, NormalFont);
        }


        // Measure the width of the CAS number field column items which
        // typically overflow the column. Used to right align after the
        // stretchable entry column (to align the columns).
        private double MeasureCasNumberFieldColumn()
        {
            var strings = new List<string>() {
                CasNumberFieldName,
                ReferenceQuantityFieldName,
                DateFieldName,
            };

            return MeasureText(strings, NormalFont);
        }


        // Measure the width of the CAS number entry column items which
        // typically overflow the column. Used to right align after the
        // stretchable entry column (to align the column).
        private double MeasureCasNumberEntryColumn()
        {
            // Measures values rather than captions, so the right column moves with each label's
            // data: a longer CAS number or date pushes rightColumnX left and shrinks
            // columnThreshold.
            var strings = new List<string>() {
                LabelInfo.CasNumber,
                LabelInfo.ReferenceQuantity,
                LabelInfo.Date,
            };

            return MeasureText(strings, NormalFont);
        }


        private void DrawLogo(double x_pos, double y_pos, double size)
        {
            string file = Path.GetTempPath();
            // The name includes the runtime type name, so each printer class writes its own temp
            // file.
            file = Path.Combine(file, GetType().Name + "_apo_ident__label_printer_logo.png");

            try
            {
                var source = "Obrinex.ApoIdentCore.Reporting.LabelPrint.Logo.png";

                // Any exception while reading, converting or saving the image lands in the catch
                // below, so the label is still built, only without a logo.
                using (var str = Assembly.GetExecutingAssembly().GetManifestResourceStream(source))
                {
                    var bitmap = new Bitmap(str);
                    bitmap.Save(file, ImageFileType.PNG);
                }

                // The image refers to the saved file by path, so the file is written first.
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
                // Logs the target path and exception to the console; nothing reaches the caller.
                Console.WriteLine("Label printer cannot load logo from file {0}: {1}", file, e);
            }
        }
    }
}
