/*
 * Renders a MergedList as an A4 portrait PDF with a title paragraph, a two-column table of default
 * and Latin names per entry, and a closing paragraph. Create draws everything twice through
 * CreateContents: first with SimulateDrawing on, only to count pages, then for real, so every
 * footer can read "Page n of total". All drawing state lives in static properties that Create and
 * CreateContents set before each pass, so calls to Create must not overlap.
 * CreateOnePageForEnumerations lays out the rows and calls AddNextPage whenever the next row or
 * the closing text would pass the inner page height.
 */
using Obrinex.Common;
using Obrinex.PdfLib;
using System.Collections.Generic;
using System.Reflection;
using Obrinex.Unix;
using System.IO;

namespace Obrinex.Pdf.MergedSubstances
{
   public static class MergedCreator
   {
      #region method Create
      public static void Create(MergedList list, string pdf_file)
      {
         Document = new Layout(PdfPageSizes.A4_PORTRAIT, pdf_file);
         Document.PDF.SetTitle(Catalog.GetString("Overview of combined substances"));
         Document.PDF.SetSubject(Catalog.GetString("This document contains a list of combined substances."));
         Document.LowerMargin = 50;
         
         Assembly assembl = Assembly.GetExecutingAssembly();
         System.IO.Stream bms = assembl.GetManifestResourceStream("SummarizedSubstances.Resources.Apo_Ident_Logo.png");
         // The logo is read from an embedded resource once per Create and then used in the header
         // on both passes.
         ObrinexLogo = new Bitmap(bms);

         Table = list;

         // first simulate to get total page number
         Document.SimulateDrawing = true;
         // Both passes must start at page 1; the simulated pass leaves CurrentPageNumber at the
         // final page count, which must be stored in TotalPageNumber before the real pass reads it
         // in footers.
         CurrentPageNumber = 1;
         CreateContents();
         TotalPageNumber = CurrentPageNumber;

         // recreate pdf
         Document.SimulateDrawing = false;
         CurrentPageNumber = 1;
         CreateContents();
         
         Document.Save();
      }
      #endregion

      #region properties
      private static int TableHeaderColor
      {
         get;
         set;
      }

      private static int TableRowColor
      {
         get;
         set;
      }

      private static int TableLineColor
      {
         get;
         set;
      }

      private static double VersionWidth
      {
         get;
         set;
      }

      private static double NamesEntryColumnWidth
      {
         get;
         set;
      }

      private static double CellSpace
      {
         get;
         set;
      }

      private static double LineWidth
      {
         get;
         set;
      }
      
      private static Layout Document
      {
         get;
         set;
      }

      private static Bitmap ObrinexLogo
      {
         get;
         set;
      }

      private static MergedList Table
      {
         get;
         set;
      }

      private static int CurrentPageNumber
      {
         get;
         set;
      }

      private static int TotalPageNumber
      {
         get;
         set;
      }

      /// <summary>
      /// Each read returns a new path, because GetRandomFileName yields a fresh name every time, so
      /// store the value if the same path is needed twice.
      /// </summary>
      public static string TempPdfFilePath
      {
         get
         {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
         }
      }

      #endregion

      static void CreateContents()
      {
         Document.SetFont(PdfFontTypes.HELVETICA, 10, PdfColors.Black);
         VersionWidth = Document.MeasureString(Table.Version) + 30;
         TableHeaderColor = 11744051;
         TableRowColor = 16764108;
         TableLineColor = 15106176;
         LineWidth = 1;
         // Text inside a cell is inset by CellSpace on each side, which is 3 units when LineWidth
         // is 1.
         CellSpace = LineWidth * 3;
         // The two columns overlap by one line width, so their shared border is drawn in one
         // place; with an inner width of 500, each column is 250.5 wide, the second starts at
         // 249.5 and ends at 500.
         NamesEntryColumnWidth = (Document.InnerPageWidth + LineWidth) / 2;
         CreateOnePageForEnumerations();
      } // CreateContents

      #region "enumerations table"


      /// <summary>
      /// A class name that contains one of these lowercase words, in any letter case, switches the
      /// first column header to the Pin Yin label.
      /// </summary>
      private static List<string> PinYinGroups = new List<string> { "herbasinica", "phytocomm", "chinamedica" };
      /// <summary>
      /// Creates the separated list of enumerations
      /// </summary>
      static void CreateOnePageForEnumerations()
      {
         double nameWidth;
         double latinWidth;

         int rowCount = 1;
         int fillColor;
         Document.SetFont(PdfFontTypes.HELVETICA, 10, PdfColors.Black); 
         Document.YPosition = 0;
         Document.XPosition = 0;
         Document.AddHeader("Obrinex GmbH");

         Document.SetFont(PdfFontTypes.HELVETICA, 12, PdfColors.Black);

         Document.YPosition = 50;
         Document.XPosition = 0;
         
         Document.AddParagraph(Table.Text1);

         double yPos = Document.ParagraphBoundingBox.Height + Document.YPosition;

         Document.SetFont(PdfFontTypes.HELVETICA, 8, PdfColors.Black);

         Document.XPosition = 0;
         // The footer sits 20 units below the inner page area, with Version on the left; page
         // numbers are added on the right only in the real pass.
         Document.YPosition = Document.InnerPageHeight + 20;

         Document.AddFooter(Table.Version);

         Document.AddHeaderBitmap(
            ObrinexLogo,
            new PdfPoint(
               (Document.InnerPageWidth - 105),
               -15),
           PdfBitmapScales.X,
            105);

         Document.SetFont(PdfFontTypes.HELVETICA_BOLD, 10, PdfColors.White);

         yPos += 30;

         PdfRect rect = new PdfRect(0, yPos, NamesEntryColumnWidth, 15);
         Document.AddRectangle(rect, LineWidth, TableLineColor, TableHeaderColor);
         string firstname = Catalog.GetString("Substance name");

         // The first match wins, and an empty ClassName matches nothing and keeps the default
         // header label.
         foreach (string item in PinYinGroups)
         {
            if (Table.ClassName.ToLower().Contains(item))
            {
               firstname = Catalog.GetString("Pin Yin");
               break;
            }
         }

         Document.YPosition = yPos + 1;
         Document.XPosition = 0;
         Document.AddParagraph(firstname, rect.Width, PdfTextAlignments.Center);

         rect = new PdfRect(NamesEntryColumnWidth - LineWidth, yPos, NamesEntryColumnWidth, 15);
         Document.AddRectangle(rect, LineWidth, TableLineColor, TableHeaderColor);
         Document.XPosition = rect.X;
         Document.YPosition = yPos + 1;
         Document.AddParagraph(Catalog.GetString("Latin name"), rect.Width, PdfTextAlignments.Center);

         // During the simulated pass TotalPageNumber is not yet known, so page numbers are written
         // only in the real pass.
         if (!Document.SimulateDrawing)
         {
            // paint footer after simulation

            Document.SetFont(PdfFontTypes.HELVETICA, 8, PdfColors.Black);

            Document.XPosition = 0;
            Document.YPosition = Document.InnerPageHeight + 20; // write page number according x-headline

            string text = string.Format(Catalog.GetString("Page {0} of {1}"), CurrentPageNumber, TotalPageNumber);
            Document.AddFooter(text, PdfTextAlignments.Right);
         }
         // The header row is 15 high, so starting the rows 14 below it makes the first row's top
         // border overlap the header's bottom border by the line width.
         yPos += 14;

         Document.SetFont(PdfFontTypes.HELVETICA, 10, PdfColors.Black);

         for (int i = 0; i < Table.Entries.Count; i++)
         {
            string name = string.Join("\n", Table.Entries[i].DefaultNames.ToArray());
            string latin = string.Join("\n", Table.Entries[i].LatinNames.ToArray());

            // rowCount starts at 1, so odd rows get TableRowColor and even rows are white.
            fillColor = rowCount % 2 == 1 ? TableRowColor : PdfColors.White; // switching row colors

            double namesColumnWidth = NamesEntryColumnWidth - (2 * CellSpace);

            nameWidth = Document.MeasureParagraph(name, namesColumnWidth).Height;
            latinWidth = Document.MeasureParagraph(latin, namesColumnWidth).Height;

            // The row height is the taller of the two measured paragraph heights, held in
            // nameWidth and latinWidth, plus 5; heights 24 and 36 give 41, and yPos then advances
            // by 40, so the next row shares this row's bottom border.
            double rowHeight = nameWidth > latinWidth ? nameWidth : latinWidth;
            rowHeight += 5; // space at top and bottom

            // A row that does not fit below the rows before it starts the next page.
            if (yPos + rowHeight > Document.InnerPageHeight)
            {
               AddNextPage(10);
               yPos = 0;
            }

            rect = new PdfRect(0, yPos, NamesEntryColumnWidth, rowHeight);
            Document.AddRectangle(rect, LineWidth, TableLineColor, fillColor);
            Document.XPosition = CellSpace;
            // The name and Latin paragraphs share this Y position, and only X moves for the Latin
            // column.
            Document.YPosition = yPos + 0.5; // topspace
            Document.AddParagraph(name, namesColumnWidth);

            rect = new PdfRect(NamesEntryColumnWidth - LineWidth, yPos, NamesEntryColumnWidth, rowHeight);
            Document.AddRectangle(rect, LineWidth, TableLineColor, fillColor);
            Document.XPosition = CellSpace + NamesEntryColumnWidth - LineWidth;
            Document.AddParagraph(latin, namesColumnWidth);

            yPos += rowHeight - LineWidth;
            rowCount++;
         }

         yPos += 30;
         // The font is set before Text2 is measured because the measured height depends on the
         // current font.
         Document.SetFont(PdfFontTypes.HELVETICA, 12, PdfColors.Black);
         // The closing text goes onto the next page where it does not fit below the table.
         if (yPos + Document.MeasureParagraph(Table.Text2, Document.InnerPageWidth).Height > Document.InnerPageHeight)
         {
            AddNextPage(12);
            yPos = 0;
         }
         Document.YPosition = yPos;
         Document.XPosition = 0;
         Document.AddParagraph(Table.Text2);
      } // CreateOnePageForEnumerations

      /// <summary>
      /// Adds the next page with its page number in the footer, then sets the font of the text
      /// that goes on.
      /// </summary>
      static void AddNextPage(double font_size)
      {
         Document.AddNewPage();
         // The page count goes up in both passes, which is how the simulated pass arrives at the
         // total.
         CurrentPageNumber++;

         if (!Document.SimulateDrawing)
         {
            Document.SetFont(PdfFontTypes.HELVETICA, 8, PdfColors.Black);
            Document.YPosition = Document.InnerPageHeight + 20;
            string text = string.Format(Catalog.GetString("Page {0} of {1}"), CurrentPageNumber, TotalPageNumber);
            Document.AddFooter(text, PdfTextAlignments.Right);
         }

         // The footer switched to 8 point, so the caller's size is restored for the text that
         // follows: 10 for table rows and 12 for the closing text.
         Document.SetFont(PdfFontTypes.HELVETICA, font_size, PdfColors.Black);
      }
      #endregion
   } // MergedCreator
} 
