/*
 * Lays out a grid of text cells on a Layout. The constructor measures each cell's wrapped text in
 * that cell's own font and keeps the tallest height per row. Draw then places bordered boxes and
 * vertically centered paragraphs from those stored heights, so cells changed after construction
 * are not measured again.
 */
using Obrinex.Unix;


namespace Obrinex.PdfLib
{
  public class PdfTable
  {
    #region Properties

    /// <summary>
    /// Shared by every table; when true, a box that AddRectangle rejects raises no
    /// PdfLayoutException and drawing goes on.
    /// </summary>
    public static bool Debug { get; set; }

    #endregion

    #region Members

    private Layout Document { get; set; }
    private PdfTableStringCell[,] TableCells { get; set; }
    private double[] RowHeights { get; set; }
    private double[] ColumnWidths { get; set; }
    private double XPadding { get; set; }
    private double YPadding { get; set; }
    private double BorderWidth { get; set; }

    #endregion

    #region Creator/Destructor

    public PdfTable(Layout document, PdfTableStringCell[,] table_cells, 
      double[] column_widths, double x_padding, double y_padding, double border_width)
    {
      this.Document = document;
      this.TableCells = table_cells;
      this.ColumnWidths = column_widths;
      this.XPadding = x_padding;
      this.YPadding = y_padding;
      this.BorderWidth = border_width;

      this.RowHeights = new double[TableCells.GetLength(0)];

      // Here x walks the rows and y walks the columns, so ColumnWidths needs one entry per column.
      // A row keeps -1 only if it has no columns.
      for(int x = 0; x < TableCells.GetLength(0); x++)
      {
        RowHeights[x] = -1;

        for (int y = 0; y < TableCells.GetLength(1); y++)
        {
          // A column 100 wide with XPadding 5 leaves 90 for the wrapped text.
          double cell_width = ColumnWidths[y] - 2 * XPadding;

          // Measuring uses the document's current font, so each cell's font is applied first.
          this.Document.SetFont(TableCells[x,y].FontType, TableCells[x,y].FontSize, TableCells[x,y].FontColor);
          TableCells[x,y].MeasuredTextSize = this.Document.MeasureParagraph(
            TableCells[x,y].Value, cell_width);

          if(TableCells[x,y].MeasuredTextSize.Height > RowHeights[x])
          {
            RowHeights[x] = TableCells[x,y].MeasuredTextSize.Height;
          }
        }
      }
    }

    #endregion

    #region Methods

    public double Draw(double x_pos, double y_pos, int border_color)
    {
      for (int x = 0; x < TableCells.GetLongLength(0); x++)
      {
        double table_pos_x = x_pos;

        for (int y = 0; y < TableCells.GetLongLength(1); y++)
        {
          PdfRect current_cell = new PdfRect();

          current_cell.X = table_pos_x;
          current_cell.Y = y_pos;
          current_cell.Width = ColumnWidths[y];
          current_cell.Height = RowHeights[x] + 2 * YPadding;

		      int fill_color = TableCells[x, y].BackgroundColor;

          if(Document.AddRectangle(current_cell, BorderWidth, border_color, fill_color) == false 
            && Debug == false)
          {
            throw new PdfLayoutException(Catalog.GetString("Table exceeds page size."));
          }

          double paragraph_y_padding = YPadding;
          // Centers shorter text in its row: a row height of 20, a text height of 12 and YPadding
          // 3 give an offset of 3 + (20 - 12) / 2 = 7.
          paragraph_y_padding += (RowHeights[x] - TableCells[x, y].MeasuredTextSize.Height) / 2;
          this.Document.YPosition = y_pos + paragraph_y_padding;
          this.Document.XPosition = table_pos_x + XPadding;

          this.Document.SetFont(TableCells[x, y].FontType, 
            TableCells[x, y].FontSize, 
            TableCells[x, y].FontColor);
      
          this.Document.AddParagraph(TableCells[x, y].Value, 
            current_cell.Width - 2 * XPadding, TableCells[x, y].Align);

          // Stepping back one BorderWidth makes neighbouring boxes overlap by one border width.
          table_pos_x += current_cell.Width - BorderWidth;
        }

        // Rows overlap in the same way: with a row height of 20, YPadding 3 and BorderWidth 1 the
        // next row starts 25 lower, and the value returned is where a further row would begin.
        y_pos += RowHeights[x] + 2 * YPadding - BorderWidth;
      }

      return y_pos;
    }

    #endregion
  }

}
