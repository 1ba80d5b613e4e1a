/*
 * Lays out a print form's grid of text entries on a label through the label printer, using the
 * base drawer's computed column positions and widths. The constructor stores the printer before
 * calling CalculateTextWidths, because the width overrides and MeasureText read LabelPrinter. Draw
 * works top to bottom: an optional title with logo and rule, then each row as either a rule or its
 * non-empty entries, moving y by multiples of the printer's font size. SetFont rebuilds the shared
 * CurrentFont from each entry, and MeasureText and DrawText read it right after.
 */
using Obrinex.ApoIdentCore.Reporting.LabelPrint;
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.GtkExtensions.Compiler;


namespace Obrinex.ApoIdentCore.Reporting.Protocol
{
	public class LabelPrintTextEntriesDrawer : TextEntriesDrawer
	{
		GenericLablePrinter LabelPrinter
		{
			get;
			set;
		}
		
		
		GraphicsFont CurrentFont
		{
			get;
			set;
		}

		
		protected override double SafetyWidth
		{
			get { return 1.0; }
		}
		

		protected override double SpacerWidth
		{
			get { return 15.0; }
		}
		

		protected override double LeftSideWidth
		{
			get { return LabelPrinter.LabelWidth; }
		}
		

		double Indent
		{
			get { return 5; }
		}
		

		/// <summary>
		/// Content width keeps Indent clear on both sides, so a label 200 wide leaves 190 for text
		/// and rules.
		/// </summary>
		protected override double PageWidth
		{
			get { return LabelPrinter.LabelWidth - 2 * Indent; }
		}
		
		
		public LabelPrintTextEntriesDrawer(
			GenericLablePrinter printer,
			PrintForm           form) : base(form)
		{
			LabelPrinter = printer;
			CalculateTextWidths();
		}
		
		
		public override bool Draw()
		{
			double y_position = DrawTitle();

			for (int row = 0; row < NumberOfRows; row++)
			{
				if (IsSpacerRow(row) == true)
				{
					// A spacer row moves down a quarter font size and draws the rule there, with
					// no further advance after it.
					y_position += 0.25 * LabelPrinter.FontSize;
					DrawLine(y_position);
				}
				else
				{
					// A text row takes 0.15 font size above the text and 1.5 below it, so each row
					// uses 1.65 font sizes in total.
					y_position += 0.15 * LabelPrinter.FontSize;
					
					for (int column = 0; column < NumberOfColumns; column++)
					{
						PrintableTextEntry entry = AllTextEntries[row, column];
						
						if (entry.TextType == PrintableEntryType.Empty)
						{
							continue;
						}

						SetFont(entry);

						DrawText(y_position, entry);
					}
					
					y_position += 1.5 * LabelPrinter.FontSize;
				}
			}
			
			return true;
		}
		
		
		/// <summary>
		/// Returns the y where rows begin: 0 without a title, otherwise the logo width, 60. The
		/// logo sits at (10, 5), and the title is drawn at 60 minus two font sizes, so a font size
		/// of 10 puts it at 40 with the rule at 60.
		/// </summary>
		double DrawTitle()
		{
			if (Form.HasTitle == false)
				return 0;
			
			double logo_width = 60;
			double y_position = 0;
			
			LabelPrinter.DrawLogo(Indent + 5, y_position + 5, logo_width);
			
			y_position = logo_width - 2 * LabelPrinter.FontSize;
			
			PrintableTextEntry entry = new PrintableTextEntry();
			
			entry.Text = Form.Title.OutputValue;
			
			entry.Font = Form.Title.Font;

			entry.XPosition = logo_width + SpacerWidth;
			
			// The title may use the room from the right of the logo and spacer to the end of the
			// page width.
			entry.MaxWidth = PageWidth - entry.XPosition;
			
			DrawText(y_position, entry);
			
			y_position = logo_width;
			
			DrawLine(y_position);
			
			return y_position;
		}

		
		protected override double MeasureText(PrintableTextEntry entry)
		{
			SetFont(entry);
			// SafetyWidth adds one unit to each measured width.
			return LabelPrinter.MeasureText(entry.Text, CurrentFont) + SafetyWidth;
		}
		
		
		/// <summary>
		/// Left empty, so the first column gets no correction here.
		/// </summary>
		protected override void CorrectFirstColumnWidth()
		{
		}
		
		
		void DrawLine(double y_pos)
		{
			LabelPrinter.DrawHorizentalLine(Indent, y_pos, PageWidth, 1);
		}
		
		
		void DrawText(
			double              y_pos,
			PrintableTextEntry  entry)
		{
			SetFont(entry);
			
			// Indent is added so that entry x 0 lines up with the start of the rules.
			LabelPrinter.DrawText(
				entry.Text,
				entry.XPosition + Indent,
				y_pos,
				CurrentFont,
				entry.MaxWidth);
		}
				
		
		/// <summary>
		/// A SMALL size uses SmallFontSize and any other size uses FontSize. A BOLD style gives a
		/// bold weight and anything else gives normal weight.
		/// </summary>
		void SetFont(PrintableTextEntry entry)
		{
			double font_size = LabelPrinter.FontSize;
			
			if (entry.Font.Size == FontSize.SMALL)
			{
				font_size = LabelPrinter.SmallFontSize;
			}
			
			GraphicsFontWeights weight = GraphicsFontWeights.Normal;
			
			if (entry.Font.Style == FontStyle.BOLD)
			{
				weight = GraphicsFontWeights.Bold;
			}
			
			CurrentFont = new GraphicsFont {
				FontName = "Helvetica",
				FontSize = font_size,
				FontWeight = weight};
		}
	}
}
