/*
 * Writes the tested-substance section for quantification reports. A bold label is followed by the
 * selected name at the tab indent. On continuation pages it stops after that line. On the first
 * page it hands the rest of the section to a text-entries drawer built from the report's specimen
 * form, then leaves 8 units of space.
 */
using Obrinex.PdfLib;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.Protocol.SubstanceProperties
{
    public class QuantificationSubstanceProperties : IDraw
    {
        protected string TestedSubstanceLabel
        {
            get => Catalog.GetString("Tested substance:");
        }

        protected GuiExtensions.GuiDescrptions.PrintForm Form
        {
            get => Args.Info.SpecimenReportForm;
        }

        protected PdfArgs Args { get; set; }

        protected Obrinex.PdfLib.Layout Layout
        {
            get => Args.Layout;
        }

        protected Obrinex.ApoIdentCore.Reporting.ReportData.ReportInfo Info
        {
            get => Args.Info;
        }

        /// <summary>
        /// Subclasses that override this must still assign Args, because Layout and Info read
        /// through it.
        /// </summary>
        protected virtual void Init(PdfArgs args)
        {
            Args = args;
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
            if (!Layout.AddParagraph(Info.SelectedName))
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
            // This first feed clears the name line. The 1.5 × paragraph feed then opens a gap
            // before the form entries.
            args.Layout.Feed(Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance);
            Layout.Feed(Args.ReferenceParagraphFeed * 1.5);

            // The form content is drawn by PdfTextEntriesDrawer, and its failure is passed up as
            // false.
            var textentries_drawer = new PdfTextEntriesDrawer(args, args.Info.SpecimenReportForm);
            if (!textentries_drawer.Draw())
            {
                return false;
            }

            args.Layout.Feed(8);

            return true;
        }
    }
}
