/*
 * Draws a print form's grid of text entries onto the shared PDF layout row by row, using the
 * reference font, line distance, paragraph feed and tab indent from PdfArgs. Widths are worked out
 * when the drawer is created, so the reference sizes must already be set. Draw places each cell at
 * its X position and returns false as soon as the layout rejects a paragraph.
 */
using System.Linq;

using Cat = Obrinex.Unix.Catalog;

using Obrinex.PdfLib;
using Obrinex.GuiExtensions.GuiDescrptions;

namespace Obrinex.ApoIdentCore.Reporting.Protocol
{
	/// <summary>
	/// Class to arrange a given printFormContent to a pdf layout
	/// </summary>
	public class PdfTextEntriesDrawer : TextEntriesDrawer
	{
		/// <summary>
		/// Creates a drawer for the given print form
		/// </summary>
		/// <param name="args">Pdf arguments holding the layout where the form should be drawn</param>
		/// <param name="form">Print form to draw</param>
		public PdfTextEntriesDrawer(PdfArgs args, PrintForm form) : base(form)
		{
			Args = args;
			CalculateTextWidths();
		}

		/// <summary>
		/// Draw the print form to given layout
		/// </summary>
		public override bool Draw()
		{
			double firstColumnheight = 0;
			double lineheight = 0;

			for (int i = 0; i < NumberOfRows; i++)
			{
				// A left-column label may be taller than the rows beside it, e.g. a 30 pt label
				// next to two 10 pt rows gives 2 × 11.5 = 23, so 7 more is fed before the spacer's
				// 1.5 × feed.
				if (IsSpacerRow(i))
				{
					if (lineheight < firstColumnheight)
					{
						Layout.Feed(firstColumnheight - lineheight);
					}

					Layout.Feed(Args.ReferenceParagraphFeed * 1.5);

					lineheight = firstColumnheight = 0;
					continue;
				}

				double maxHeight = 0;

				// Write lines
				for (int j = 0; j < NumberOfColumns; j++)
				{
					var entry = AllTextEntries[i, j];

					if (entry.TextType != PrintableEntryType.Empty)
					{
						SetFont(entry);
						Layout.XPosition = entry.XPosition;

						if (!Layout.AddParagraph(entry.Text, entry.MaxWidth))
						{
							return false;
						}

						double height = Layout.ParagraphBoundingBox.Height;

						if (entry.ColumnType == PrintableEntryType.LeftSideText)
						{
							firstColumnheight = height;
						}
						else if (height > maxHeight)
						{
							maxHeight = height;
						}
					}
				}

				Layout.Feed(maxHeight + Args.ReferenceLineDistance);
				lineheight += maxHeight + Args.ReferenceLineDistance;
			}

			return true;
		}

		protected override double MeasureText(PrintableTextEntry entry)
		{
			SetFont(entry);

			return Args.Layout.MeasureString(entry.Text) + SafetyWidth;
		}

		protected override void CorrectFirstColumnWidth()
		{
			// Takes the first column width minus three spaces measured in the font of the first
			// non-empty entry, and makes it the maximum width of every non-empty first-column
			// entry; the entry text is swapped only for that measurement and then restored.
			if (!HasLeftSideText) return;

			double firstColumnWidth = ColumnWidths.Values.First();
			bool firstSpacerFound = false;

			// find width of space for first caracter (spacer), and reset width of first column
			for (int i = 0; i < NumberOfRows; i++)
			{
				var entry = AllTextEntries[i, 0];

				if (entry.TextType != PrintableEntryType.Empty)
				{
					if (!firstSpacerFound)
					{
						var tmp = entry.Text;
						entry.Text = "   ";
						firstColumnWidth -= MeasureText(entry);
						entry.Text = tmp;

						firstSpacerFound = true;
					}

					entry.MaxWidth = firstColumnWidth;
				}
			}
		}

		private void SetFont(PrintableTextEntry entry)
		{
			var referenceFontSize = Args.ReferenceFontSize;
			// Small entries use 0.8 of the reference size, e.g. 8 pt at the default 10.
			if (entry.Font.Size == FontSize.SMALL) referenceFontSize = Args.ReferenceSmallFontSize;

			var fontType = PdfFontTypes.HELVETICA;
			if (entry.Font.Style == FontStyle.ITALIC) fontType = PDFjet.NET.CoreFont.HELVETICA_BOLD;

			Layout.SetFont(fontType, referenceFontSize, PdfColors.Black);
		}

		#region Properties

		protected override double SafetyWidth
		{
			get => 1;
		}

		protected override double SpacerWidth
		{
			get => 15;
		}

		protected override double LeftSideWidth
		{
			get => Args.ReferenceTabIndent;
		}

		protected override double PageWidth
		{
			get => Args.Layout.InnerPageWidth;
		}

		private PdfArgs Args
		{
			get; set;
		}

		private Layout Layout
		{
			get => Args.Layout;
		}

		#endregion Properties
	}
}
