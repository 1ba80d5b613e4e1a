/*
 * Extends the common substance section with a German marking, drawn in the right half of row 3.
 * Init sets the marking label only when marking is activated. DrawRow3Right writes that label and
 * then draws coloured circles from the marking state at the value indent. The label is also added
 * to the measured label column, so the right column is wide enough for it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Obrinex.AnalysisModule.Identification;
using Obrinex.PdfLib;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.SubstanceProperties
{
    public class GermanySubstanceProperties :
        CommonSubstanceProperties
    {
        /// <summary>
        /// Set by Init. It is an empty string when the marking is not activated.
        /// </summary>
        protected string BakMarkingLabel { get; set; }

        /// <summary>
        /// The base Init has to run first, because Info reads the Args that it assigns.
        /// </summary>
        protected override void Init(PdfArgs args)
        {
            base.Init(args);

            BakMarkingLabel = string.Empty;

            if (Info.BAKMarkingActivated)
            {
                BakMarkingLabel = "BAK-Kennzeichnung:";
            }
        }

        /// <summary>
        /// DoLineFeed is not set here. The row feed still happens because the base left hook for
        /// row 3 sets it.
        /// </summary>
        protected override bool DrawRow3Right()
        {
            bool ret;

            Layout.XPosition = IndentX2;
            ret = Layout.AddParagraph(BakMarkingLabel);

            if (!ret)
            {
                return false;
            }

            Layout.XPosition = IndentX3;
            // The font size scales the circles, and the drawing starts at the current value
            // position.
            return DrawBakMarking(Layout.XPosition, Layout.YPosition, Args.ReferenceFontSize);
        }

        /// <summary>
        /// Draws one circle when the state is Nonconformant, otherwise one circle for each set flag,
        /// side by side. Returns true without drawing when the marking is off.
        /// </summary>
        private bool DrawBakMarking(double x_pos_ref, double y_pos_ref, double ref_font_size)
        {
            if (!Info.BAKMarkingActivated)
            {
                return true;
            }

            // The size and offsets are derived from the font size. A size of 9 gives a diameter of
            // 3, a vertical offset of 5.4 and a horizontal offset of 3, so the first circle sits 3
            // right of the x reference.
            double diameter = ref_font_size / 3;
            double offset_y = 1.8 * diameter;
            double offset_x = 1.0 * diameter;

            double line_width = 0.1;

            PdfPoint circle_pos;
            int circle_brush;

            double circle_offset_y = y_pos_ref + offset_y;
            double circle_x = x_pos_ref + offset_x;

            // NONCONFORMANT is compared for exact equality and replaces all other circles. Every
            // other state is checked flag by flag.
            if (Info.BAKMarking == BAKMarkingState.NONCONFORMANT)
            {
                circle_pos = new PdfPoint(circle_x, circle_offset_y);
                circle_brush = 0xF20000;

                if (!Layout.AddCircle(circle_pos,
                    diameter, line_width, PdfColors.Black, circle_brush, false))
                {
                    return false;
                }
            }
            else
            {
                if (Info.BAKMarking.HasFlag(BAKMarkingState.ACCEPTABLE_AGE_BY_IMPORT))
                {
                    circle_pos = new PdfPoint(circle_x, circle_offset_y);
                    circle_brush = 0xF2F200;
                    // After each drawn circle x moves by 2.7 × offset_x (8.1 for a font size of
                    // 9). Circles for later flags therefore sit side by side, with no gap left for
                    // flags that are not set.
                    circle_x += 2.7 * offset_x;

                    if (!Layout.AddCircle(circle_pos,
                        diameter, line_width, PdfColors.Black, circle_brush, false))
                    {
                        return false;
                    }
                }

                if (Info.BAKMarking.HasFlag(BAKMarkingState.ACCEPTABLE_AGE_USER))
                {
                    circle_pos = new PdfPoint(circle_x, circle_offset_y);
                    circle_brush = 0x0000F2;
                    circle_x += 2.7 * offset_x;

                    if (!Layout.AddCircle(circle_pos,
                        diameter, line_width, PdfColors.Black, circle_brush, false))
                    {
                        return false;
                    }
                }

                // Orange is always the last circle, so x is not advanced after it.
                if (Info.BAKMarking.HasFlag(BAKMarkingState.IRREGULARITY))
                {
                    circle_pos = new PdfPoint(circle_x, circle_offset_y);
                    circle_brush = 0xF29C00;

                    if (!Layout.AddCircle(circle_pos,
                        diameter, line_width, PdfColors.Black, circle_brush, false))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        protected override List<string> InitLabelColumn()
        {
            // The base labels are copied in order, and the marking label is appended as a fourth
            // entry.
            var labels = base.InitLabelColumn();

            const int COUNT = 1;
            int total_count = COUNT + labels.Count;
            var values = new List<string>(total_count);
            // SetCount fixes the list's length at 4 before the span writes, so the copy and the
            // indexed write stay inside it.
            CollectionsMarshal.SetCount(values, total_count);
            var span = CollectionsMarshal.AsSpan(values);

            var target = span;
            int offset = 0;

            var src = CollectionsMarshal.AsSpan(labels);
            src.CopyTo(target.Slice(offset, src.Length));
            offset += src.Length;

            // This adds only a label. The content column is not extended, so the circles do not
            // count toward its width.
            target[offset] = BakMarkingLabel;

            return values;
        }
    }
}
