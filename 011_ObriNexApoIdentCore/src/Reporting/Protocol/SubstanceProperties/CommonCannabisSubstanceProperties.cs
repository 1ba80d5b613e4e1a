using System.Collections.Generic;

using Obrinex.ApoIdentCore.Reporting.ReportData;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.SubstanceProperties
{
    /// <summary>
    /// This variant replaces the right-hand check boxes of rows 1 and 2 with THC and CBD content
    /// values, and leaves row 3 left empty.
    /// </summary>
    public class CommonCannabisSubstanceProperties : CommonSubstanceProperties
    {
        #region override

        // Another line needed for THC and CBD
        protected override void Init(PdfArgs args)
        {
            base.Init(args);

            // The inputs are shown as given with a percent sign appended; an empty input shows
            // just "%".
            ThcContent = Info.THCInput + "%";
            CbdContent = Info.CBDInput + "%";
        }

        // Again no check box, but content value for THC
        protected override bool DrawRow1Right()
        {
            // DoLineFeed is set because this row writes text instead of a check box, so the base
            // has to advance the line.
            DoLineFeed = true;

            Layout.XPosition = IndentX2;
            if (!Layout.AddParagraph(ThcContentLabel))
            {
                return false;
            }

            // The value column starts at IndentX3, so labels and values line up between the THC
            // and CBD rows.
            Layout.XPosition = IndentX3;

            return Layout.AddParagraph(ThcContent);
        }

        // Again no check box, but content value for CBD
        protected override bool DrawRow2Right()
        {
            DoLineFeed = true;

            Layout.XPosition = IndentX2;
            if (!Layout.AddParagraph(CbdContentLabel))
            {
                return false;
            }

            Layout.XPosition = IndentX3;

            return Layout.AddParagraph(CbdContent);
        }

        protected override bool DrawRow3Left()
        {
            return true;
        }

        // Insert THC/CBD content column widget title (content widget is processed in base function)
        protected override List<string> InitLabelColumn()
        {
            List<string> baseLabels = base.InitLabelColumn();
            // The THC and CBD labels are appended after the base labels, in the same order as the
            // values in InitContentColumn, so each label pairs with its value by position.
            List<string> labels     = [
                .. baseLabels, 
                ThcContentLabel, 
                CbdContentLabel
            ];

            return labels;
        }

        // Insert THC/CBD content value widget (content widget title is processed in base function)
        protected override List<string> InitContentColumn()
        {
            List<string> baseContent = base.InitContentColumn();
            List<string> content     = [
                .. baseContent,
                ThcContent,
                CbdContent
            ];

            return content;
        }
        #endregion

        #region private
        private string ThcContentLabel
        {
            get
            {
                return Catalog.GetString("THC content:");
            }
        }

        private string CbdContentLabel
        {
            get
            {
                return Catalog.GetString("CBD content:");
            }
        }

        private string ThcContent { get; set; }

        private string CbdContent { get; set; }

        #endregion
    }
}
