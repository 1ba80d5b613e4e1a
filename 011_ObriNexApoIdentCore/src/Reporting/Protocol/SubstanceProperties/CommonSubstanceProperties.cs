/*
 * Writes the tested-substance section of a report. The substance name comes first. On the first
 * page only, the synonyms and a two-column property grid follow. Draw calls Init to capture the
 * arguments and format dates, then measures the right-hand label and value texts to place four
 * indents. After that it walks six row pairs through virtual DrawRowNRight/DrawRowNLeft hooks that
 * subclasses override. The hooks share the layout cursor, the indent properties and the DoLineFeed
 * flag, which decides whether a row advanced the cursor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCommon;
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.SubstanceProperties
{
    public class CommonSubstanceProperties :
        IDraw
    {
        /// <summary>
        /// Each label property calls Catalog.GetString on every read, so it returns the translated
        /// text each time.
        /// </summary>
        protected string TestedSubstanceLabel
        {
            get => Catalog.GetString("Tested substance:");
        }

        protected string SynonymsLabel
        {
            get => Catalog.GetString("Synonyms:");
        }

        protected string BatchLabel
        {
            get => Catalog.GetString("Batch:");
        }

        protected string ProducerLabel
        {
            get => Catalog.GetString("Producer:");
        }

        protected string CasNumberLabel
        {
            get => Catalog.GetString("CAS Number:");
        }

        protected string CorrectionFactorLabel
        {
            get => Catalog.GetString("Corr. factor:");
        }

        protected string DistributorLabel
        {
            get => Catalog.GetString("Supplier:");
        }

        protected string PriceLabel
        {
            get => Catalog.GetString("Cost Price:");
        }

        protected string VarietyLabel
        {
            get => Catalog.GetString("Variety:");
        }

        protected string DeadLineLabel
        {
            get => Catalog.GetString("Expiry date:");
        }

        protected string ReferenceQuantityLabel
        {
            get => Catalog.GetString("Quantity:");
        }

        protected string DeliveryDateLabel
        {
            get => Catalog.GetString("Delivery date:");
        }

        protected Layout Layout
        {
            get => Args.Layout;
        }

        protected Obrinex.ApoIdentCore.Reporting.ReportData.ReportInfo Info
        {
            get => Args.Info;
        }

        /// <summary>
        /// Set by Init. Layout and Info read through it, so it must be assigned before either is
        /// used.
        /// </summary>
        protected PdfArgs Args { get; set; }

        /// <summary>
        /// The formatted expiry, quantity and delivery texts are filled by Init. They are drawn in
        /// the right column and also measured to size that column.
        /// </summary>
        protected string DeadLineDate { get; set; }

        protected string ReferenceQuantity { get; set; }

        protected string DeliveryDate { get; set; }

        /// <summary>
        /// IndentX0 and IndentX1 are the left column's label and value x positions. IndentX2 and
        /// IndentX3 are the right column's label and value x positions. Draw computes them before
        /// any row hook runs.
        /// </summary>
        protected double IndentX0 { get; set; }

        protected double IndentX1 { get; set; }

        protected double IndentX2 { get; set; }

        protected double IndentX3 { get; set; }

        /// <summary>
        /// The wrap width for left-column values, so long texts stay clear of the right column.
        /// </summary>
        protected double Column0Width { get; set; }

        /// <summary>
        /// A row hook sets this when it writes something. Draw then feeds one line after the pair
        /// and clears the flag.
        /// </summary>
        protected bool DoLineFeed { get; set; }

        /// <summary>
        /// Subclasses extend this, and must call the base first so that Args and the formatted
        /// texts exist. "d" is the short date format.
        /// </summary>
        protected virtual void Init(PdfArgs args)
        {
            Args = args;

            DeadLineDate = Info.MinExpiryDate.ToString("d");

            ReferenceQuantity = Info.ReferenceQuantity;

            // A DeliveryDate of DateTime.MinValue becomes an empty string, so no date is printed.
            DeliveryDate = (Info.DeliveryDate == System.DateTime.MinValue) ?
                string.Empty : Info.DeliveryDate.ToString("d");
        }

        public bool Draw(PdfArgs args)
        {
            Init(args);

            // substance information
            Layout.Feed(Args.ReferenceParagraphFeed * 1.5);

            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, Args.ReferenceFontSize, PdfColors.Black);
            Layout.XPosition = 0;
            if (!Layout.AddParagraph(TestedSubstanceLabel))
            {
                return false;
            }

            Layout.XPosition = Args.ReferenceTabIndent;
            if (!Layout.AddParagraph(GetSelectSubstanceName()))
            {
                return false;
            }

            // if this is not the first page
            if (Args.State.CurrentPage > 1)
            {
                Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);
                return true;
            }

            Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);
            Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);

            Layout.XPosition = 0;
            if (!Layout.AddParagraph(SynonymsLabel))
            {
                return false;
            }

            Layout.XPosition = Args.ReferenceTabIndent;
            if (!Layout.AddParagraph(GetSynonyms()))
            {
                return false;
            }

            Layout.Feed(Args.ReferenceParagraphFeed * 1.5);
            Layout.SetFont(PdfFontTypes.HELVETICA, Args.ReferenceFontSize, PdfColors.Black);

            // Both widths are the widest measured text in the regular font set just above, so the
            // right column fits its longest label and value.
            double label_colum_width = MeasureColumnWidth(InitLabelColumn());
            double content_colum_width = MeasureColumnWidth(InitContentColumn());

            IndentX0 = 0;
            IndentX1 = Args.ReferenceTabIndent;
            // For example, an inner width of 500, a label width of 80 and a content width of 60
            // give IndentX2 = 350 and IndentX3 = 438. With a tab indent of 100, Column0Width is
            // 350 − 100 − 30 = 220.
            IndentX2 = Layout.InnerPageWidth - label_colum_width - content_colum_width - 10;
            IndentX3 = Layout.InnerPageWidth - content_colum_width - 2;
            Column0Width = (IndentX2 - Args.ReferenceTabIndent) - 30;

            Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);

            DoLineFeed = false;

            // Right is drawn before left in each pair. The left value may wrap to several lines,
            // so drawing it last leaves its bounding box as the one the row feed measures.
            if (!DrawRow0Right()) return false;
            if (!DrawRow0Left()) return false;

            // When neither hook of a pair set DoLineFeed, the next pair is drawn on the same line.
            if (DoLineFeed)
            {
                Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);
                DoLineFeed = false;
            }

            if (!DrawRow1Right()) return false;
            if (!DrawRow1Left()) return false;

            if (DoLineFeed)
            {
                Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);
                DoLineFeed = false;
            }

            if (!DrawRow2Right()) return false;
            if (!DrawRow2Left()) return false;

            if (DoLineFeed)
            {
                Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);
                DoLineFeed = false;
            }

            if (!DrawRow3Right()) return false;
            if (!DrawRow3Left()) return false;

            if (DoLineFeed)
            {
                Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);
                DoLineFeed = false;
            }

            if (!DrawRow4Right()) return false;
            if (!DrawRow4Left()) return false;

            if (DoLineFeed)
            {
                Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);
                DoLineFeed = false;
            }

            if (!DrawRow5Right()) return false;
            if (!DrawRow5Left()) return false;

            // After the last pair the feed happens without checking the flag, so the section
            // always ends below its last row.
            Layout.Feed(Layout.ParagraphBoundingBox.Height + Args.ReferenceLineDistance);

            return true;
        }

        /// <summary>
        /// For a quantification the variety is appended after three spaces. For example, "N",
        /// "Variety:" and "V" give "N   Variety: V".
        /// </summary>
        protected string GetSelectSubstanceName()
        {
            if (Info.AnalysisType == AnalysisType.Quantification)
            {
                string name_var = string.Format("{0}   {1} {2}",
                    Info.SelectedName, VarietyLabel, Info.Variety);
                return name_var;
            }
            else
            {
                return Info.SelectedName;
            }
        }

        /// <summary>
        /// Each left hook sets DoLineFeed, writes the label at IndentX0 and writes the value at
        /// IndentX1 wrapped to Column0Width. The value's paragraph result is returned.
        /// </summary>
        protected virtual bool DrawRow0Left()
        {
            DoLineFeed = true;

            Layout.XPosition = IndentX0;
            if (!Layout.AddParagraph(BatchLabel))
            {
                return false;
            }

            Layout.XPosition = IndentX1;
            return Layout.AddParagraph(Info.Batch, Column0Width);
        }

        /// <summary>
        /// Each right hook that writes sets DoLineFeed and places the label at IndentX2 and the
        /// value at IndentX3. The value gets no wrap width.
        /// </summary>
        protected virtual bool DrawRow0Right()
        {
            DoLineFeed = true;

            Layout.XPosition = IndentX2;
            if (!Layout.AddParagraph(DeadLineLabel))
            {
                return false;
            }

            Layout.XPosition = IndentX3;
            return Layout.AddParagraph(DeadLineDate);
        }

        protected virtual bool DrawRow1Left()
        {
            DoLineFeed = true;

            Layout.XPosition = IndentX0;
            if (!Layout.AddParagraph(ProducerLabel))
            {
                return false;
            }

            Layout.XPosition = IndentX1;
            return Layout.AddParagraph(Info.Producer, Column0Width);
        }

        /// <summary>
        /// The base draws nothing on the right for rows 1 to 3. It leaves DoLineFeed unchanged and
        /// returns true, so the left hook alone decides the feed.
        /// </summary>
        protected virtual bool DrawRow1Right()
        {
            return true;
        }

        protected virtual bool DrawRow2Left()
        {
            DoLineFeed = true;

            Layout.XPosition = IndentX0;
            if (!Layout.AddParagraph(CasNumberLabel))
            {
                return false;
            }

            Layout.XPosition = IndentX1;
            return Layout.AddParagraph(Info.CasNumber, Column0Width);
        }

        protected virtual bool DrawRow2Right()
        {
            return true;
        }

        protected virtual bool DrawRow3Left()
        {
            DoLineFeed = true;

            Layout.XPosition = IndentX0;
            if (!Layout.AddParagraph(CorrectionFactorLabel))
            {
                return false;
            }

            Layout.XPosition = IndentX1;
            return Layout.AddParagraph(Info.CorrectionFactor, Column0Width);
        }

        protected virtual bool DrawRow3Right()
        {
            return true;
        }

        protected virtual bool DrawRow4Left()
        {
            DoLineFeed = true;

            Layout.XPosition = IndentX0;
            if (!Layout.AddParagraph(DistributorLabel))
            {
                return false;
            }

            Layout.XPosition = IndentX1;
            return Layout.AddParagraph(Info.Distributor, Column0Width);
        }

        protected virtual bool DrawRow4Right()
        {
            DoLineFeed = true;

            Layout.XPosition = IndentX2;
            if (!Layout.AddParagraph(ReferenceQuantityLabel))
            {
                return false;
            }

            Layout.XPosition = IndentX3;
            return Layout.AddParagraph(ReferenceQuantity);
        }

        protected virtual bool DrawRow5Left()
        {
            DoLineFeed = true;

            Layout.XPosition = IndentX0;
            if (!Layout.AddParagraph(PriceLabel))
            {
                return false;
            }

            Layout.XPosition = IndentX1;
            return Layout.AddParagraph(Info.Price, Column0Width);
        }

        protected virtual bool DrawRow5Right()
        {
            DoLineFeed = true;

            Layout.XPosition = IndentX2;
            if (!Layout.AddParagraph(DeliveryDateLabel))
            {
                return false;
            }

            Layout.XPosition = IndentX3;
            return Layout.AddParagraph(DeliveryDate);
        }

        protected string GetSynonyms()
        {
            // The entries are joined with "; ", so ["A", "B"] becomes "A; B". An empty collection
            // gives an empty string.
            string syn = string.Join("; ", Info.Synonyms.ToArray());
            return syn;
        }

        /// <summary>
        /// Returns the largest measured width in the list, or 0 for an empty list. For example,
        /// widths 40, 65 and 50 give 65.
        /// </summary>
        protected double MeasureColumnWidth(List<string> values)
        {
            double width = 0;

            foreach (string value in values)
            {
                double current_width = Layout.MeasureString(value);

                if (current_width > width)
                {
                    width = current_width;
                }
            }

            return width;
        }

        protected virtual List<string> InitLabelColumn()
        {
            const int COUNT = 3;
            var values = new List<string>(COUNT);
            // SetCount makes the list three entries long so the span writes below land in it.
            // Without it the span would be empty and the writes would fail.
            CollectionsMarshal.SetCount(values, COUNT);
            var span = CollectionsMarshal.AsSpan(values);

            span[0] = DeadLineLabel;
            span[1] = ReferenceQuantityLabel;
            span[2] = DeliveryDateLabel;

            return values;
        }

        /// <summary>
        /// The values correspond to the labels by index and must match what the right-hand row
        /// hooks draw, or the column would be too narrow for them.
        /// </summary>
        protected virtual List<string> InitContentColumn()
        {
            const int COUNT = 3;
            var values = new List<string>(COUNT);
            CollectionsMarshal.SetCount(values, COUNT);
            var span = CollectionsMarshal.AsSpan(values);

            span[0] = DeadLineDate;
            span[1] = ReferenceQuantity;
            span[2] = DeliveryDate;

            return values;
        }
    }
}
