/*
 * Prints exactly one page through a GTK PrintOperation. BeginPrint sizes the paper from PageSize
 * plus the page offset, in points. DrawPage wraps the print's Cairo context in a
 * CairoGraphicCompiler, asks HandleData for the graphics object covering the page area, and
 * traverses it to draw. Only an Error result from Run is raised as an exception.
 */
namespace Obrinex.GtkExtensions.Printing
{
  using System;
  using Gtk;

  using Obrinex.GtkExtensions.Compiler;
  using Obrinex.Unix;

  /// <summary>
  /// Linux printing.
  /// </summary>
  public class LinuxPrinting : Printing
  {
    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="LinuxPrinting"/> class.
    /// </summary>
    /// <param name="printer">Printer.</param>
    /// <param name="document">Document.</param>
    /// <param name="page_size">Page size.</param>
    /// <param name="page_offset">Page offset.</param>
    /// <param name="orientation">Orientation.</param>
    /// <param name="handle_data">Data callback handler.</param>
    public LinuxPrinting(string printer, string document, GraphicsSize page_size, GraphicsPoint page_offset, int orientation, PrintDataHandler handle_data)
    {
      this.PrinterName = printer;
      this.DocumentName = document;
      this.HandleData = handle_data;
      this.PageSize = page_size;
      this.PageOffset = page_offset;
      this.Orientation = orientation;
    }

    #endregion constructors

    #region public methods

    /// <inheritdoc/>
    public override void PrintData()
    {
      PrintOperation print = new PrintOperation();

      // An empty or null document name falls back to the localized word "Page".
      print.JobName = string.IsNullOrEmpty(this.DocumentName) ? Catalog.GetString("Page") : this.DocumentName;
      // With UseFullPage, drawing coordinates start at the paper corner rather than inside the
      // margins.
      print.UseFullPage = true;

      print.PrintSettings = new PrintSettings();
      print.PrintSettings.Quality = PrintQuality.High;

      print.PrintSettings.Printer = this.PrinterName;

      print.BeginPrint += (sender, e) =>
      {
        double paper_width = 0;
        double paper_height = 0;

        // required because the Printing.PageSize is in portrait format and doesn't get swapped
        if ((this.Orientation / 90) == 0 || (this.Orientation / 90) == 2)
        {
          // Orientation / 90 is 0 or 2 for 0 and 180 degrees. For example, a width of 210 with
          // zero offset gives 210 / 25.4 * 72 ≈ 595.3 points.
          paper_width = ((this.PageSize.Width + Math.Abs(this.PageOffset.X)) / Printing.SYSTEM_DRAWING_PAGE_FORMAT) * 72;
          paper_height = ((this.PageSize.Height + Math.Abs(this.PageOffset.Y)) / Printing.SYSTEM_DRAWING_PAGE_FORMAT) * 72;
        }
        else
        {
          // For 90 and 270 degrees the offsets are swapped, so the X offset is added to the height
          // and the Y offset to the width.
          paper_width = ((this.PageSize.Width + Math.Abs(this.PageOffset.Y)) / Printing.SYSTEM_DRAWING_PAGE_FORMAT) * 72;
          paper_height = ((this.PageSize.Height + Math.Abs(this.PageOffset.X)) / Printing.SYSTEM_DRAWING_PAGE_FORMAT) * 72;
        }

        print.PrintSettings.PaperSize = new PaperSize(string.Empty, string.Empty, paper_width, paper_height);

        print.NPages = 1;
      };

      print.DrawPage += (sender, e) =>
      {
        // The drawing area uses only the page size. The offsets that enlarged the paper are not
        // included here.
        double paper_width = this.PageSize.Width / Printing.SYSTEM_DRAWING_PAGE_FORMAT * 72.0;
        double paper_height = this.PageSize.Height / Printing.SYSTEM_DRAWING_PAGE_FORMAT * 72.0;

        // Disposing this compiler at the end of the block also disposes the print's Cairo context
        // and its target.
        using (var context = new CairoGraphicCompiler(e.Context.CairoContext))
        {
          using (var object3D = new GraphicsCompiler(this.HandleData(
                  new GraphicsRectangle(0, 0, paper_width, paper_height), context), context))
          {
            object3D.TraverseVisualTree();
          }

        }
      };

      // With the Print action, GTK prints directly without showing a dialog, and no parent window
      // is given. A cancelled job returns without an exception.
      PrintOperationResult response = print.Run(PrintOperationAction.Print, null);
      if (response == PrintOperationResult.Error)
      {
        throw new Exception(Catalog.GetString("Printer settings are invalid."));
      }
    }

    #endregion public methods
  }
}
