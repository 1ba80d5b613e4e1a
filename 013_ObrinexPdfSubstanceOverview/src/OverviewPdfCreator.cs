/*
 * Renders a substance overview as an A4 landscape PDF. It starts with a list of contents naming
 * each model class and the page it starts on. One table section per class follows, listing each
 * substance's default names, Latin names and, optionally, its classification. Run lays the
 * document out twice with the same methods: first with SimulateDrawing on, to learn where every
 * class starts and how many pages there are, then for real so those numbers can be printed. The
 * page methods share layout state through private properties and return the index where they
 * stopped, or -1 when everything fit. An error page replaces the list when it is null or empty.
 */
using Obrinex.Common;
using Obrinex.PdfLib;
using Obrinex.Unix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Obrinex.Pdf.SubstanceOverview
{
    /// <summary>
    /// Holds the company name used in page headers; Run and its page methods reset or recompute
    /// every other property.
    /// </summary>
    public class OverviewPdfCreator
    {
        /// <summary>
        /// Private, so instances are created only through Create.
        /// </summary>
        private OverviewPdfCreator(string company_name_for_inquiries)
        {
            CompanyNameForInquiries = company_name_for_inquiries;
        }

        /// <summary>
        /// Builds a creator and runs it once, ending with the document saved by Layout.Save under
        /// file_name.
        /// </summary>
        public static void Create(
            PdfModelStructure list
          , string company_name_for_inquiries
          , string file_name
          , OverviewErrorType error_type)
        {
            var pdf_creator = new OverviewPdfCreator(company_name_for_inquiries);
            pdf_creator.Run(
                list: list
              , file_name: file_name
              , error_type: error_type);
        }

        public void Run(
            PdfModelStructure list
          , string file_name
          , OverviewErrorType error_type)
        {
            // A new Layout per Run, with LowerMargin set before any drawing so that every page
            // type, including the error page, gets it.
            Document = new Layout(
                page_size: PdfPageSizes.A4_LANDSCAPE
              , file_name: file_name);
            Document.PDF.SetTitle(Catalog.GetString("Substance overview"));
            Document.PDF.SetSubject(Catalog.GetString("This document contains a list of substances."));
            Document.LowerMargin = 50;
            
            // The logo is read from an embedded resource and placed on list-of-contents pages, on
            // content page headers and on the error page.
            Stream image_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SubstanceOverview.Resources.Apo_Ident_Logo.png");
            ObrinexLogo = new Bitmap(stream: image_stream);
            
            // With nothing to list, the error page is drawn only when an error type was given;
            // with None nothing is drawn before Save.
            if (list == null || list.IsEmpty)
            {
                if (error_type != OverviewErrorType.None)
                {
                    CreateSorryPage(error_type);
                }
            }
            else
            {
                Version = list.Version;
                ModelStructure = list;
                
                // First pass: with drawing simulated, laying out the list of contents and all
                // tables records every class's PageNumber in CreateContents and leaves the final
                // page count in CurrentPageNumber. Page numbers and the "Page x of y" footers are
                // skipped in this pass because they are not known yet.
                Document.SimulateDrawing = true;
                CurrentPageNumber = 1;
                CreateListOfContents();
                CreateContents();
                // Must be set before the second pass, which prints it in every page counter
                // footer.
                TotalPageNumber = CurrentPageNumber;
                
                // Second pass repeats the identical layout, so pages break at the same places and
                // the recorded page numbers stay valid; resetting CurrentPageNumber to 1 makes the
                // counter run through the same values again.
                Document.SimulateDrawing = false;
                CurrentPageNumber = 1;
                CreateListOfContents();
                CreateContents();
            }
            
            Document.Save();
        }

        /// <summary>
        /// One-based number of the page being laid out; incremented after every AddNewPage.
        /// </summary>
        private int CurrentPageNumber { get; set; }

        /// <summary>
        /// Page count taken from the simulated pass.
        /// </summary>
        private int TotalPageNumber { get; set; }

        private Layout Document { get; set; }

        /// <summary>
        /// Copied from the list; printed at the lower left of each content page and measured for
        /// VersionWidth.
        /// </summary>
        private string Version { get; set; }

        private Bitmap ObrinexLogo { get; set; }

        private PdfModelStructure ModelStructure { get; set; }

        /// <summary>
        /// Printed as the first header line on every page type.
        /// </summary>
        private string CompanyNameForInquiries { get; set; }

        /// <summary>
        /// Lower-case fragments; a class whose lower-cased name contains any of them gets the first
        /// column titled "Pin Yin" instead of "Substance name".
        /// </summary>
        private List<string> PinYinClassifiers = new List<string>(new string[] { "herbasinica", "phytocomm", "chinamedica" });

        #region ListOfContents

        /// <summary>
        /// Lays out list-of-contents pages until every class entry is placed, then pads to an even
        /// page count. Example: if a page holds 8 entries and there are 20 classes, the calls
        /// return 8, 16 and -1, LOC_EntriesPerPage becomes 8, 8, 4 and CurrentPageNumber ends at 3.
        /// Padding then adds a blank page 4, so CreateContents, which adds a page before each
        /// class, starts the first class on page 5.
        /// </summary>
        private void CreateListOfContents()
        {
            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 12
              , font_color: PdfColors.Black);
            // Measured at 12 pt; this width is used as the column width for the "Page" label and
            // for every page number, each centred in it.
            LOC_PageEntryWidth = Document.MeasureString(" " + Catalog.GetString("Page") + " ");
            
            // Entries start at y 150 and are 50 apart; the page number column starts at x 620.
            LOC_PageEntryFeed = 50;
            LOC_PageEntryX = 620;
            LOC_PageEntryY = 150;
            
            LOC_EntriesPerPage = new List<int>();
            int start = 0;
            int last_start = 0;
            while (true)
            {
                // Index of the first class that did not fit, or -1 when the rest of the list fit
                // on this page.
                start = CreateOnePageForListOfContents(start_index: start);
                if (start == -1)
                {
                    LOC_EntriesPerPage.Add(ModelStructure.ModelClasses.Count - last_start);
                    break;
                }

                // Number of entries placed on the page just finished.
                LOC_EntriesPerPage.Add(start - last_start);
                Document.AddNewPage();
                CurrentPageNumber++;
                last_start = start;
            }

            // An odd count of list pages gets one blank page, so the first content page, added by
            // CreateContents, has an odd number.
            if (0 != (CurrentPageNumber % 2))
            {
                Document.AddNewPage();
                CurrentPageNumber++;
            }
        }

        /// <summary>
        /// Draws one list-of-contents page (company header, title box, logo, column label and
        /// footers), then as many class entries as fit, starting at start_index. Each entry is a
        /// class name with a thin rule 20 below it. The rule is drawn first, and a false return
        /// from AddHorizontalLine is taken as the page being full, so that entry's index is
        /// returned for the next page. Entry page numbers come from PdfModelClassEntry.PageNumber
        /// and are drawn only when not simulating, after CreateContents has set them.
        /// </summary>
        private int CreateOnePageForListOfContents(
            int start_index)
        {
            var rect = new PdfRect(
                x: 0
              , y: 0
              , width: 0
              , height: 0);

            // Title box, heading rule and entry rules span from x 60 to 80 short of the inner page
            // width.
            double left_border = 60;
            double right_border = Document.InnerPageWidth - 80;

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA_BOLD
              , font_size: 10
              , font_color: PdfColors.Black);
            Document.YPosition = 0;
            Document.XPosition = 0;
            Document.AddHeader(CompanyNameForInquiries);

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 9
              , font_color: PdfColors.Black);
            Document.YPosition = 11;
            Document.XPosition = 0;
            Document.AddHeader(Catalog.GetString("Example Street 1, 00000 Example City\nTel. +00 000-000 000 0"));

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA_BOLD
              , font_size: 14
              , font_color: PdfColors.White);
            // The filled title box is 20 wider than the header text, which is drawn in white,
            // centred, 3 below the box top.
            double width = Document.MeasureString(ModelStructure.ListOfContentsHeader);
            width += 20;
            rect.X = left_border;
            rect.Y = 70;
            rect.Width = width;
            rect.Height = 24;
            Document.AddRectangle(
                rect: rect
              , fill_color: PdfColors.ObrinexRed);
            Document.YPosition = 73;
            Document.XPosition = left_border;
            Document.AddParagraph(
                text: ModelStructure.ListOfContentsHeader
              , paragraph_width: width
              , alignment: PdfTextAlignments.Center);

            // Logo scaled to 105 wide and right-aligned to the right border, above the rule at
            // 94.5 that closes the heading.
            Document.AddBitmap(
                bitmap: ObrinexLogo
              , point: new PdfPoint(right_border - 105, 55)
              , scale_type: PdfBitmapScales.X
              , reference_length: 105);
            Document.AddHorizontalLine(
                x: left_border
              , y: 94.5
              , width: right_border - left_border
              , line_width: 1);

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 10
              , font_color: PdfColors.Black);
            Document.XPosition = LOC_PageEntryX;
            Document.YPosition = 110;
            Document.AddParagraph(
                text: " " + Catalog.GetString("Page") + " "
              , paragraph_width: LOC_PageEntryWidth
              , alignment: PdfTextAlignments.Center);

            Document.XPosition = 0;
            Document.YPosition = Document.InnerPageHeight + 5;
            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 8
              , font_color: PdfColors.Black);
            Document.AddFooter(text: "© Obrinex GmbH");

            // TotalPageNumber is known only after the first pass, so the counter is written only
            // when really drawing.
            if (!Document.SimulateDrawing)
            {
                Document.SetFont(
                    font_type: PdfFontTypes.HELVETICA
                  , font_size: 8
                  , font_color: PdfColors.Black);
                Document.XPosition = 0;
                Document.YPosition = Document.InnerPageHeight + 20;

                string l1 = string.Format(
                    Catalog.GetString("Page {0} of {1}")
                  , CurrentPageNumber
                  , TotalPageNumber);
                Document.AddFooter(l1, PdfTextAlignments.Right);
            }

            // Entries restart at the fixed first-entry position on every page.
            double start_y = LOC_PageEntryY;
            for (int i = start_index; i < ModelStructure.ModelClasses.Count; i++)
            {
                // The fit test uses the rule at start_y + 20, the lowest element of the entry.
                if (!Document.AddHorizontalLine(
                    x: left_border
                  , y: start_y + 20
                  , width: right_border - left_border
                  , line_width: 0.5))
                {
                    return i;
                }
                Document.SetFont(
                    font_type: PdfFontTypes.HELVETICA_BOLD
                  , font_size: 11
                  , font_color: PdfColors.ObrinexRed);
                Document.YPosition = start_y;
                Document.XPosition = left_border;
                Document.AddParagraph(text: ModelStructure.ModelClasses[i].ModelClassName);

                // The page number reuses the y position set for the class name and is centred in
                // the same column as the "Page" label.
                if (!Document.SimulateDrawing)
                {
                    Document.SetFont(
                        font_type: PdfFontTypes.HELVETICA
                      , font_size: 11
                      , font_color: PdfColors.Black);
                    Document.XPosition = LOC_PageEntryX;
                    string page = ModelStructure.ModelClasses[i].PageNumber.ToString();
                    Document.AddParagraph(
                        text: page
                      , paragraph_width: LOC_PageEntryWidth
                      , alignment: PdfTextAlignments.Center);
                }

                start_y += LOC_PageEntryFeed;
            }
            return -1;
        }

        /// <summary>
        /// Width of " Page " at 12 pt, recomputed at the start of each pass.
        /// </summary>
        private double LOC_PageEntryWidth { get; set; }

        private double LOC_PageEntryFeed { get; set; }

        private double LOC_PageEntryX { get; set; }

        private double LOC_PageEntryY { get; set; }

        /// <summary>
        /// Number of entries placed on each list-of-contents page, in page order; rebuilt on every
        /// call of CreateListOfContents.
        /// </summary>
        private List<int> LOC_EntriesPerPage { get; set; }

        #endregion

        #region Contents

        /// <summary>
        /// Computes the table geometry, then starts every class on a fresh page and adds further
        /// pages while CreateOnePageForEnumerations reports substances left over. In the simulated
        /// pass it also stores each class's first page number for the list of contents.
        /// </summary>
        private void CreateContents()
        {
            Document.SetFont(
                  font_type: PdfFontTypes.HELVETICA
                , font_size: 12
                , font_color: PdfColors.Black);
            // Width of the 12 pt "Classifier: " label plus 5; the class name is drawn starting at
            // this x.
            SubstanceGroupNameWidth = Document.MeasureString(Catalog.GetString("Classifier:") + " ") + 5;

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 10
              , font_color: PdfColors.Black);
            // The version footer's width plus 30 is kept clear on both sides of the centred
            // class-name footer.
            VersionWidth = Document.MeasureString(Version) + 30;
            
            TableHeaderColor = 0xB33333;
            TableRowColor = 0xFFCCCC;
            TableLineColor = 0xE68080;

            LineWidth = 1;
            // Padding between a cell border and its text: three line widths.
            CellSpace = LineWidth * 3;
            
            NamesSummaryColumnWidth = 0;
            if (ModelStructure.ShowClassificationColumn)
            {
                // Classification column: 150 for text plus padding on both sides.
                NamesSummaryColumnWidth = 150 + 2 * CellSpace;
            }

            if (ModelStructure.ShowClassificationColumn)
            {
                // The two name columns share what is left, each overlapping its neighbour by
                // LineWidth so borders coincide, and the table spans exactly the inner width.
                // Example with inner width 700: the summary column is 156, the name columns are
                // (700 - 156 + 2) / 2 = 273 wide at x 0 and 272, and the summary column starts at
                // 544 and ends at 700.
                NamesEntryColumnWidth = (Document.InnerPageWidth - NamesSummaryColumnWidth + 2 * LineWidth) / 2;
            }
            else
            {
                // Without the classification column, 2 * ((W + 1) / 2) - 1 = W, so the second
                // column ends exactly at the inner width W.
                NamesEntryColumnWidth = (Document.InnerPageWidth + LineWidth) / 2;
            }
            
            foreach (PdfModelClassEntry model_entry in ModelStructure.ModelClasses)
            {
                // Shared with CreateOnePageForEnumerations, which reads the rows from here.
                CurrentSubstances = model_entry.Substances;

                if (Document.SimulateDrawing)
                {
                    // Plus one because the class's first page is added by the AddNewPage just
                    // below.
                    model_entry.PageNumber = CurrentPageNumber + 1;
                }

                // Each iteration adds a page and resumes at the index returned for the previous
                // page; a class with no substances still gets one page showing only the table
                // header.
                int starting_index = 0;
                int ending_index = starting_index;
                do
                {
                    Document.AddNewPage();
                    CurrentPageNumber++;
                    starting_index = ending_index;
                    ending_index = CreateOnePageForEnumerations(
                        start_index: starting_index
                      , class_name: model_entry.ModelClassName);
                }
                while (ending_index != -1);
            }
        }

        /// <summary>
        /// Draws one content page for a class: company header, "Classifier:" line, logo, footers
        /// with version, class name and page counter, the table header row, then substance rows
        /// from start_index until one does not fit. Returns that substance's index, or -1 when
        /// every remaining row of the class is on this page.
        /// </summary>
        private int CreateOnePageForEnumerations(
            int start_index
          , string class_name)
        {
            double width;
            double name_width;
            double latin_width;
            double summary_width;
            var rect = new PdfRect(
                x: 0
              , y: 0
              , width: 0
              , height: 0);
            
            // Counter for alternating fill colours; it restarts at 1 on every page, so each page
            // begins with a tinted row.
            int row_number = 1;
            double start_y;

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 10
              , font_color: PdfColors.Black);
            Document.YPosition = 0;
            Document.XPosition = 0;
            Document.AddHeader(CompanyNameForInquiries);

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 12
              , font_color: PdfColors.Black);
            Document.YPosition = 50;
            Document.AddParagraph(Catalog.GetString("Classifier:") + " ");
            Document.XPosition = SubstanceGroupNameWidth;
            Document.AddParagraph(class_name);
            // The table top follows the class-name paragraph's height, so a wrapping class name
            // pushes the table down.
            start_y = Document.ParagraphBoundingBox.Height + Document.YPosition;

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 8
              , font_color: PdfColors.Black);
            Document.XPosition = 0;
            Document.YPosition = Document.InnerPageHeight + 20;
            Document.AddFooter(Version);

            // The class name is centred between margins of VersionWidth on both sides, keeping it
            // clear of the left-aligned version.
            width = Document.InnerPageWidth - 2 * VersionWidth;
            Document.XPosition = VersionWidth;
            Document.AddFooter(class_name, width, PdfTextAlignments.Center);

            // Logo scaled to 105 wide and right-aligned to the inner page width.
            Document.AddHeaderBitmap(
                bitmap: ObrinexLogo
              , point: new PdfPoint(Document.InnerPageWidth - 105, -15)
              , scale_type: PdfBitmapScales.X
              , reference_length: 105);

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA_BOLD
              , font_size: 10
              , font_color: PdfColors.White);
            // Gap of 10 between the class-name line and the table.
            start_y += 10;

            rect = new PdfRect(
                x: 0
              , y: start_y
              , width: NamesEntryColumnWidth
              , height: 15);
            Document.AddRectangle(
                rect: rect
              , line_width: LineWidth
              , line_color: TableLineColor
              , fill_color: TableHeaderColor);
            // The first matching fragment switches the title and ends the search.
            string substance_name = Catalog.GetString("Substance name");
            foreach (string pin_yin_classifier in PinYinClassifiers)
            {
                if (class_name.ToLower().Contains(pin_yin_classifier))
                {
                    substance_name = Catalog.GetString("Pin Yin");
                    break;
                }
            }
            Document.YPosition = start_y + 1;
            Document.XPosition = 0;
            Document.AddParagraph(
                text: substance_name
              , paragraph_width: rect.Width
              , alignment: PdfTextAlignments.Center);

            // Starts LineWidth left of the first column's right edge so the two borders overlap.
            rect = new PdfRect(
                x: NamesEntryColumnWidth - LineWidth
              , y: start_y
              , width: NamesEntryColumnWidth
              , height: 15);
            Document.AddRectangle(
                rect: rect
              , line_width: LineWidth
              , line_color: TableLineColor
              , fill_color: TableHeaderColor);
            Document.XPosition = rect.X;
            Document.YPosition = start_y + 1;
            Document.AddParagraph(
                text: Catalog.GetString("Latin name")
              , paragraph_width: rect.Width
              , alignment: PdfTextAlignments.Center);
            
            if (ModelStructure.ShowClassificationColumn)
            {
                // x = 2 * (column width - LineWidth) places it directly after the overlapping
                // second name column.
                rect = new PdfRect(
                    x: (NamesEntryColumnWidth - LineWidth) * 2
                  , y: start_y
                  , width: NamesSummaryColumnWidth
                  , height: 15);
                Document.AddRectangle(
                    rect: rect
                  , line_width: LineWidth
                  , line_color: TableLineColor
                  , fill_color: TableHeaderColor);
                Document.XPosition = rect.X;
                Document.YPosition = start_y + 1;
                Document.AddParagraph(
                    text: Catalog.GetString("Classification")
                  , paragraph_width: rect.Width
                  , alignment: PdfTextAlignments.Center);
            }

            if (!Document.SimulateDrawing)
            {
                Document.SetFont(
                    font_type: PdfFontTypes.HELVETICA
                  , font_size: 8
                  , font_color: PdfColors.Black);
                Document.XPosition = 0;
                Document.YPosition = Document.InnerPageHeight + 20;

                string l1 = string.Format(
                    Catalog.GetString("Page {0} of {1}")
                  , CurrentPageNumber
                  , TotalPageNumber);
                Document.AddFooter(l1, PdfTextAlignments.Right);
            }

            // The header row is 15 high; advancing by only 14 makes the first data row share the
            // header's bottom border.
            start_y += 14;

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 10
              , font_color: PdfColors.Black);

            for (int j = start_index; j < CurrentSubstances.Count; j++)
            {
                // Names are joined with line breaks so each name gets its own line in the cell.
                string names_default =  string.Join("\n", CurrentSubstances[j].DefaultNames.ToArray());
                string names_latin = string.Join("\n", CurrentSubstances[j].LatinNames.ToArray());
                string names_classification = string.Empty;
                // Classification text appears only for substances with two or more classification
                // members, for example a name followed by "(3 substances)"; other classification
                // cells stay empty.
                if (ModelStructure.ShowClassificationColumn && !CurrentSubstances[j].IsSingleClassiification)
                {
                    names_classification = CurrentSubstances[j].ClassificationName;
                    names_classification += string.Format(" " + Catalog.GetString("({0} substances)"), CurrentSubstances[j].NumberOfClassificationMembers);
                }
                
                // Odd rows on the page get the tinted colour, even rows white.
                int color = (row_number % 2) == 1 ? TableRowColor : PdfColors.White;
                double max_name_width = NamesEntryColumnWidth - 2 * CellSpace;
                double max_summary_width = NamesSummaryColumnWidth - 2 * CellSpace;
                
                // name_width, latin_width and summary_width hold measured paragraph heights at the
                // cell text width; the tallest of them plus 5 becomes the row height.
                name_width = Document.MeasureParagraph(
                    text: names_default
                  , paragraph_width: max_name_width).Height;
                latin_width = Document.MeasureParagraph(
                    text: names_latin
                  , paragraph_width: max_name_width).Height;
                summary_width = 0;
                if (ModelStructure.ShowClassificationColumn)
                {
                    summary_width = Document.MeasureParagraph(
                        text: names_classification
                      , paragraph_width: max_summary_width).Height;
                }
                
                double row_height = name_width > latin_width ? name_width : latin_width;
                row_height = row_height > summary_width ? row_height : summary_width;

                row_height += 5;

                rect = new PdfRect(
                    x: 0
                  , y: start_y
                  , width: NamesEntryColumnWidth
                  , height: row_height);
                // The first cell's rectangle is the page-full test: if it does not fit, this
                // substance is returned and drawn on the next page; a substance too tall for a
                // whole page throws.
                if (!Document.AddRectangle(
                    rect: rect
                  , line_width: LineWidth
                  , line_color: TableLineColor
                  , fill_color: color))
                {
                    if (j == start_index)
                    {
                        // A row that does not fit even on a fresh page never will.
                        throw new PdfLayoutException(Catalog.GetString("Table exceeds page size."));
                    }
                    return j;
                }

                Document.XPosition = CellSpace;
                // Text sits 0.5 below the row top; YPosition is not changed again, so the Latin
                // and classification cells use the same line.
                Document.YPosition = start_y + 0.5;
                Document.AddParagraph(
                    text: names_default
                  , paragraph_width: max_name_width);

                rect = new PdfRect(
                    x: NamesEntryColumnWidth - LineWidth
                  , y: start_y
                  , width: NamesEntryColumnWidth
                  , height: row_height);
                Document.AddRectangle(
                    rect: rect
                  , line_width: LineWidth
                  , line_color: TableLineColor
                  , fill_color: color);
                Document.XPosition = CellSpace + NamesEntryColumnWidth - LineWidth;
                Document.AddParagraph(
                    text: names_latin
                  , paragraph_width: max_name_width);
                
                if (ModelStructure.ShowClassificationColumn)
                {
                    rect = new PdfRect(
                        x: (NamesEntryColumnWidth - LineWidth) * 2
                      , y: start_y
                      , width: NamesSummaryColumnWidth
                      , height: row_height);
                    Document.AddRectangle(
                        rect: rect
                      , line_width: LineWidth
                      , line_color: TableLineColor
                      , fill_color: color);
                    Document.XPosition = CellSpace + (NamesEntryColumnWidth - LineWidth) * 2;
                    Document.AddParagraph(
                        text: names_classification
                      , paragraph_width: max_summary_width);
                }

                // The next row starts LineWidth above this row's bottom, so adjacent rows share
                // one border.
                start_y += (row_height - LineWidth);
                row_number++;
            }
            return -1;
        }

        private double SubstanceGroupNameWidth { get; set; }

        private double VersionWidth { get; set; }

        /// <summary>
        /// Substances of the class being drawn; set per class by CreateContents.
        /// </summary>
        private List<PdfSubstanceEntry> CurrentSubstances { get; set; }

        private int TableHeaderColor { get; set; }

        private int TableRowColor { get; set; }

        private int TableLineColor { get; set; }

        /// <summary>
        /// Zero when the classification column is hidden, which also makes max_summary_width
        /// negative but unused.
        /// </summary>
        private double NamesSummaryColumnWidth { get; set; }

        private double NamesEntryColumnWidth { get; set; }
        
        private double CellSpace { get; set; }

        private double LineWidth { get; set; }

        #endregion

        /// <summary>
        /// Draws a single page explaining why no list could be produced: company header, a large
        /// headline and a reason line chosen by error_type, the logo and a second embedded image.
        /// OverviewErrorType.None has no case here; it would leave the headline empty and add no
        /// reason line.
        /// </summary>
        private void CreateSorryPage(OverviewErrorType error_type)
        {
            string warning_paragraph = string.Empty;

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA_BOLD
              , font_size: 10
              , font_color: PdfColors.Black);
            Document.YPosition = 55;
            Document.XPosition = 0;
            Document.AddHeader(CompanyNameForInquiries);

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 9
              , font_color: PdfColors.Black);
            Document.YPosition = 66;
            Document.XPosition = 0;
            Document.AddHeader(Catalog.GetString("Example Street 1, 00000 Example City\nTel. +00 000-000 000 0"));

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA_BOLD
              , font_size: 20
              , font_color: PdfColors.Black);
            switch (error_type)
            {
                case OverviewErrorType.NoAvailablePdf:
                    {
                        warning_paragraph = Catalog.GetString("Cannot show the list of available substances.");
                        break;
                    }
                case OverviewErrorType.NoNewPdf:
                    {
                        warning_paragraph = Catalog.GetString("Cannot show the list of new substances.");
                        break;
                    }
                case OverviewErrorType.NotMeasurablePdf:
                    {
                        warning_paragraph = Catalog.GetString("Cannot show the list of not-measurable substances.");
                        break;
                    }
            }
            Document.YPosition = 150;
            Document.AddParagraph(
                text: warning_paragraph
              , alignment: PdfTextAlignments.Center);

            Document.AddBitmap(
                bitmap: ObrinexLogo
              , point: new PdfPoint(Document.InnerPageWidth - 105, 55)
              , scale_type: PdfBitmapScales.X
              , reference_length: 105);

            // Second embedded image, scaled to 30% of the inner width and placed 30% across and
            // 40% down the inner page.
            Stream image_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SubstanceOverview.Resources.sorry.bmp");
            var bitmap = new Bitmap(stream: image_stream);

            Document.AddBitmap(
                bitmap: bitmap
              , point: new PdfPoint(0.3 * Document.InnerPageWidth, 0.4 * Document.InnerPageHeight)
              , scale_type: PdfBitmapScales.X
              , reference_length: 0.3 * Document.InnerPageWidth);

            Document.SetFont(
                font_type: PdfFontTypes.HELVETICA
              , font_size: 12
              , font_color: PdfColors.Black);
            
            // The reasons block starts at seven eighths of the inner height; the reason line below
            // it is indented 20 more and placed 16 lower.
            Document.YPosition = Document.InnerPageHeight * 0.875;
            Document.XPosition = 150;
            warning_paragraph = Catalog.GetString("Possible reasons for this error are:");
            Document.AddParagraph(warning_paragraph);

            Document.XPosition = 170;
            Document.YPosition += 16;
            switch (error_type)
            {
                case OverviewErrorType.NoAvailablePdf:
                    {
                        warning_paragraph = Catalog.GetString("- No substance groups are defined for the device.");
                        Document.AddParagraph(warning_paragraph);
                        break;
                    }
                case OverviewErrorType.NoNewPdf:
                    {
                        warning_paragraph = Catalog.GetString("- No substances have been added since the last IdentModule update.");
                        Document.AddParagraph(warning_paragraph);
                        break;
                    }
                case OverviewErrorType.NotMeasurablePdf:
                    {
                        warning_paragraph = Catalog.GetString("- There are no entries of not-measurable substances.");
                        Document.AddParagraph(warning_paragraph);
                        break;
                    }
            }
        }
    }
}
