/*
 * Builds a landscape A4 PDF ranking list of identification matches in a temporary file, all within
 * the constructor: it makes the header and logo, a title line, an eight-column table, and a
 * footer, then saves. Column widths are measured before anything is drawn. Ranking and
 * Classification widths come from the text, and the remaining six columns share what is left
 * equally. GetPosition and GetWidth turn a column index into an x and a width, overlapping
 * neighbours by LineWidth so that their borders coincide. Show opens the saved file, and Delete
 * removes it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using Obrinex.Common;
using Obrinex.Unix;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification.Result;
using Obrinex.PdfLib;


namespace Obrinex.ApoIdentCore.Reporting.RankingList
{
	public class RankingListPdf
	{
		private Layout Document
		{
			get;
			set;
		}

		private Bitmap ObrinexLogo
		{
			get;
			set;
		}

		private string FileName
		{
			get;
			set;
		}

		private ApoIdentResultSet Result
		{
			get;
			set;
		}

		/// <summary>
		/// Border thickness, which is also the overlap between neighbouring cells and rows.
		/// </summary>
		private double LineWidth
		{
			get;
			set;
		}

		/// <summary>
		/// Width shared by each of the six columns after Classification.
		/// </summary>
		private double CellWidth
		{
			get;
			set;
		}

		private double RankingWidth
		{
			get;
			set;
		}

		private double ClassificationWidth
		{
			get;
			set;
		}

		private double FontHeight
		{
			get;
			set;
		}

		private string TestId
		{
			get;
			set;
		}

		/// <summary>
		/// Cap on the Classification column's measured width and on clipped names.
		/// </summary>
		private double MaxWidth
		{
			get;
			set;
		}

		private string IdentModuleVersion
		{
			get;
			set;
		}

		private string ApoIdentVersion
		{
			get;
			set;
		}


		/// <summary>
		/// The build order matters: widths are measured in CreateContent before the table is drawn,
		/// and Save writes the file that Show and Delete later use.
		/// </summary>
		public RankingListPdf(
			ApoIdentResultSet result,
			string test_id,
			
			string apo_ident_version,
			string ident_module_version)
		{
			ApoIdentVersion = apo_ident_version;
			IdentModuleVersion = ident_module_version;
			LineWidth = 0.5;
			FontHeight = 10.0;
			Result = result;
			TestId = test_id;
			MaxWidth = 180.0;

			CreateHeader();
			CreateContent();
			CreateFooter();
			Save();
		}


		private void CreateHeader()
		{
			// A random temporary name gives each instance its own file.
			FileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
			Document = new Layout(PdfPageSizes.A4_LANDSCAPE, FileName);
			Document.PDF.SetTitle(Catalog.GetString("Ranking list"));
			Document.PDF.SetSubject(Catalog.GetString("This ranking list shows the result of identification."));
			Document.RightMargin = 50;
			Document.SetFont(PdfFontTypes.HELVETICA, 9, PdfColors.Black);
			Document.YPosition = 11;
			Document.XPosition = 0;
			Document.AddHeader(Catalog.GetString("Sample Street 1, 00000 Sampletown\nTel. +00 000-000 000 0"));

			Assembly asm = Assembly.GetExecutingAssembly();
			
			// The resource name must match the embedded logo's manifest name, or no stream is
			// returned.
			Stream stream = asm.GetManifestResourceStream(
				"Obrinex.ApoIdentCore.Reporting.RankingList.Apo_Ident_Logo.png");
			
			ObrinexLogo = new Bitmap(stream);
			// Places the logo 105 units wide, with its right edge at the inner page width and its
			// top at y 11.
			Document.AddBitmap(
				ObrinexLogo,
				new PdfPoint(Document.InnerPageWidth - 105.0, 11.0),
				PdfBitmapScales.X,
				105.0);
		}


		/// <summary>
		/// Adds header text
		/// </summary>
		protected void AddHeaderLine(string header)
		{
			Document.SetFont(PdfFontTypes.HELVETICA_BOLD, 14, PdfColors.Black);
			// The title line goes at a fixed y of 63, below the header area.
			Document.YPosition = 63;
			Document.XPosition = 0;
			Document.AddParagraph(header, PdfTextAlignments.Left);
		}


		/// <summary>
		/// Measures width of classification names
		/// </summary>
		protected void MeasureClassificationNames(
			string header)
		{
			Document.SetFont(PdfFontTypes.HELVETICA_BOLD, FontHeight, PdfColors.Black);
			ClassificationWidth = Document.MeasureString(header);
			Document.SetFont(PdfFontTypes.HELVETICA, FontHeight, PdfColors.Black);
			foreach (NormalizedPcaMatch match in Result.PcaMatches)
			{
				double width = Document.MeasureString(match.EvaluationClassificationName);
				if (width > ClassificationWidth)
					ClassificationWidth = width;
			}
			if (ClassificationWidth > MaxWidth)
				ClassificationWidth = MaxWidth;
			ClassificationWidth += 10.0;
		}


		/// <summary>
		/// Measure Ranking (Rating) text width
		/// </summary>
		protected void MeasureRanking(
			string header)
		{
			Document.SetFont(PdfFontTypes.HELVETICA_BOLD, FontHeight, PdfColors.Black);
			RankingWidth = Document.MeasureString(header) + 10.0;
		}


		/// <summary>
		/// Measures cell width
		/// </summary>
		protected void MeasureCellWidth()
		{
			// Adds back seven line widths so that the left shifts in GetPosition are undone: the
			// last column then ends exactly at the inner page width.
			double width = Document.InnerPageWidth - RankingWidth - ClassificationWidth;
			width += (7 * LineWidth);
			CellWidth = width / 6;
		}
		
				
		/// <summary>
		/// Column 0 starts at 0, column 1 after Ranking, column 2 after Classification, and each
		/// later column a further CellWidth on. Each column is then shifted left by column ×
		/// LineWidth. With Ranking 50, Classification 190, CellWidth 84.25 and a line width of 0.5,
		/// column 3 starts at 240 + 84.25 − 1.5 = 322.75.
		/// </summary>
		public double GetPosition(int column)
		{
			double x = -column * LineWidth;
			switch (column)
			{
				case 0:
					break;
				
				case 1:
					x += RankingWidth;
					break;
				
				case 2:
					x += RankingWidth + ClassificationWidth;
					break;
				
				default:
					x += RankingWidth + ClassificationWidth;
					x += (column - 2) * CellWidth;
					break;
			}
			return x;
		}


		/// <summary>
		/// Every column from index 2 on gets the same CellWidth.
		/// </summary>
		public double GetWidth(int column)
		{
			double width;
			switch (column)
			{
				case 0:
					width = RankingWidth;
					break;
				
				case 1:
					width = ClassificationWidth;
					break;
				
				default:
					width = CellWidth;
					break;
			}
			return width;
		}


		/// <summary>
		/// Creates table header
		/// </summary>
		protected void CreateTableHeader(
			List<string> headers)
		{
			Document.SetFont(PdfFontTypes.HELVETICA, FontHeight, PdfColors.Black);
			
			double height = FontHeight * 1.5;
			
			// Header boxes start at y 94, and the text sits 0.15 font size below the box top.
			Document.YPosition = 94.0 + 0.15 * FontHeight;
			for (int i = 0; i < headers.Count; i++)
			{
				double position = GetPosition(i);
				double width = GetWidth(i);

				PdfRect rect = new PdfRect(position, 94.0, width, height);
				Document.AddRectangle(rect, LineWidth, PdfColors.Gray, PdfColors.White);

				Document.XPosition = position;
				Document.AddParagraph(headers[i], width, PdfTextAlignments.Center);
			}
		}


		/// <summary>
		/// Creates list
		/// </summary>
		protected void CreateList()
		{
			double height = FontHeight * 1.5;
			double position, width;

			// The first row's boxes start one line width above the header's bottom edge, so the
			// borders overlap.
			double y_position = 94.0 + height - LineWidth;
			Document.YPosition = 94.0 + 0.1 * FontHeight + height;
			
			string cell;
			PdfRect rect;
			// The rating is shown as a percentage, so 0.8734 becomes "87.34%".
			string rating  = (Result.Rating * 100).ToString("f2") + "%";
			bool black_score = false;
			bool black_rating = false;
			if (Result.TruePositive == true)
				black_score = true;
			if (Result.ClassificationMatch == true)
				black_rating = true;
			
			for (int i = 0; i < Result.PcaMatches.Count; i++)
			{
				Document.SetFont(PdfFontTypes.HELVETICA, FontHeight, PdfColors.ObrinexRed);
				
				// Every row shows 0.00% except the first row, which shows the result's rating when
				// ClassificationMatch is set.
				string assessment =  (0).ToString("f2") + "%";
				int color = PdfColors.White;
				// Even-indexed rows get the alternate fill, which stripes the table.
				if (i % 2 == 0)
					color = 0xDDDDDD;
				// Only the first row's font colour changes when TruePositive is set. The font is
				// reset at the top of each pass, so later rows keep ObrinexRed.
				if (i == 0 & black_score == true)
					Document.SetFont(PdfFontTypes.HELVETICA, FontHeight, 0x008000);
				if (i == 0 & black_rating == true)
					assessment = rating;
				NormalizedPcaMatch match = Result.PcaMatches[i];
				position = GetPosition(0);
				width = GetWidth(0);
				rect = new PdfRect(position, y_position, width, height);
				Document.AddRectangle(rect, LineWidth, PdfColors.Gray, color);
				// Ranks are padded to two digits, so 1 becomes "01".
				cell = (i + 1).ToString("D2");
				Document.XPosition = position;
				Document.AddParagraph(cell, width, PdfTextAlignments.Center);
				
				position = GetPosition(1);
				width = GetWidth(1);
				rect = new PdfRect(position, y_position, width, height);
				Document.AddRectangle(rect, LineWidth, PdfColors.Gray, color);
				// Names are clipped to MaxWidth and drawn left-aligned, 5 units inside the cell.
				cell = ClipText(match.EvaluationClassificationName);
				Document.XPosition = position + 5;
				Document.AddParagraph(cell, width, PdfTextAlignments.Left);

				position = GetPosition(2);
				width = GetWidth(2);
				rect = new PdfRect(position, y_position, width, height);
				Document.AddRectangle(rect, LineWidth, PdfColors.Gray, color);
				cell = match.SampleId;
				Document.XPosition = position;
				Document.AddParagraph(cell, width, PdfTextAlignments.Center);

				position = GetPosition(3);
				width = GetWidth(3);
				rect = new PdfRect(position, y_position, width, height);
				Document.AddRectangle(rect, LineWidth, PdfColors.Gray, color);
				cell = match.Significance.ToString("f4");
				Document.XPosition = position;
				Document.AddParagraph(cell, width, PdfTextAlignments.Center);

				position = GetPosition(4);
				width = GetWidth(4);
				rect = new PdfRect(position, y_position, width, height);
				Document.AddRectangle(rect, LineWidth, PdfColors.Gray, color);
				cell = match.Confidence.ToString("f4");
				Document.XPosition = position;
				Document.AddParagraph(cell, width, PdfTextAlignments.Center);

				position = GetPosition(5);
				width = GetWidth(5);
				rect = new PdfRect(position, y_position, width, height);
				Document.AddRectangle(rect, LineWidth, PdfColors.Gray, color);
				cell = match.Correlation.ToString("f4");
				Document.XPosition = position;
				Document.AddParagraph(cell, width, PdfTextAlignments.Center);

				position = GetPosition(6);
				width = GetWidth(6);
				rect = new PdfRect(position, y_position, width, height);
				Document.AddRectangle(rect, LineWidth, PdfColors.Gray, color);
				// Distances above 999999 are shown as "> 999999.0".
				if (match.Distance > 999999)
					cell = "> " + (999999).ToString("f1");
				else
					cell = match.Distance.ToString("f1");
				Document.XPosition = position;
				Document.AddParagraph(cell, width, PdfTextAlignments.Center);

				position = GetPosition(7);
				width = GetWidth(7);
				rect = new PdfRect(position, y_position, width, height);
				Document.AddRectangle(rect, LineWidth, PdfColors.Gray, color);
				cell = assessment;
				Document.XPosition = position;
				Document.AddParagraph(cell, width, PdfTextAlignments.Center);

				// Each row moves down its height minus one line width, so the borders of
				// neighbouring rows coincide.
				y_position += height - LineWidth;
				Document.YPosition += height - LineWidth;
			}
		}


		/// <summary>
		/// Clip text that paragraphs does not break in spliting words.
		/// </summary>
		protected string ClipText(string text)
		{
			// Text that already fits is returned unchanged. Otherwise characters are added one at
			// a time while the text plus "..." still fits, measured in the current font. If not
			// even the first character fits, only "..." is returned.
			if (Document.MeasureString(text) <= MaxWidth)
				return text;
			
			string clipped_text = string.Empty;

			foreach (char c in text)
			{
				if (Document.MeasureString(clipped_text + c + "...") > MaxWidth)
					break;
				
				clipped_text += c;
			}
			return clipped_text + "...";
		}


		private void CreateContent()
		{
			// The title gives the test ID and whether the result is a true positive.
			string str = string.Format(
					Catalog.GetString("Details of measurement with ID {0}: {1}"),
					TestId,
					(Result.TruePositive == true) ? Catalog.GetString("Identified") : Catalog.GetString("No match"));
			AddHeaderLine(str);

			// Both widths must be measured before MeasureCellWidth, which reads them.
			MeasureRanking(Catalog.GetString("Ranking"));
			MeasureClassificationNames(Catalog.GetString("Classification"));
			MeasureCellWidth();

			List<string> headers = new List<string>()
			{
				Catalog.GetString("Ranking"),
				Catalog.GetString("Classification"),
				Catalog.GetString("Sample ID"),
				Catalog.GetString("Significance"),
				Catalog.GetString("Confidence"),
				Catalog.GetString("Correlation"),
				Catalog.GetString("Distance"),
				Catalog.GetString("Rating")
			};
			CreateTableHeader(headers);
			CreateList();
		}


		private void CreateFooter()
		{
			string str = string.Format(Catalog.GetString("Created by NextStep Apo-Ident {0}, IdentModule {1} {2}, https://www.vendor.example"), ApoIdentVersion, IdentModuleVersion, ApoIdentInfo.COPYRIGHT);
			Document.XPosition = 0;
			// The footer is placed 20 units above the inner page bottom, and the date is drawn
			// right-aligned in the current culture's short date pattern.
			Document.YPosition = Document.InnerPageHeight - 20;
			Document.SetFont(PdfFontTypes.HELVETICA, 8.0, PdfColors.Black);
			Document.AddFooter(str);
			str = DateTime.Now.ToString("d");
			Document.AddParagraph(str, PdfTextAlignments.Right);
		}


		private void Save()
		{
			Document.Save();
		}


		public void Show()
		{
			// Passes the saved file's path to Process.OpenUri.
			Process.OpenUri(FileName);
		}


		public void Delete()
		{
			// The existence check means that calling Delete again does nothing.
			if (File.Exists(FileName) == true)
				File.Delete(FileName);
		}
	}
}
