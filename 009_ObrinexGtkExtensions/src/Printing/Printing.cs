namespace Obrinex.GtkExtensions.Printing
{
  using System.Runtime.Versioning;

  using Obrinex.GtkExtensions.Compiler;

  /// <summary>
  /// Printing.
  /// </summary>
  public abstract class Printing
  {
    #region constants

    /// <summary>
    /// All page sizes in System.Drawing seem to be expresed in 1/100 inch
    /// </summary>
    protected const double SYSTEM_DRAWING_PAGE_FORMAT = 25.4f;

    #endregion constants

    #region delegates

    /// <summary>
    /// Printing.
    /// </summary>
    /// <param name="area">Area to print on paper</param>
    /// <param name="translator">Graphics translator</param>
    public delegate GraphicsObject PrintDataHandler(GraphicsRectangle area, GenericGraphicCompiler translator);

    #endregion delegates

    #region abstract method

    /// <summary>
    /// Prints the data.
    /// </summary>
    public abstract void PrintData();

    #endregion abstract method

    #region public properties

    /// <summary>
    /// Gets or sets the name of the printer.
    /// </summary>
    /// <value>The name of the printer.</value>
    public string PrinterName { get; set; }

    /// <summary>
    /// Gets or sets the name of the document.
    /// </summary>
    /// <value>The name of the document.</value>
    public string DocumentName { get; set; }

    /// <summary>
    /// Gets or sets the size of the page.
    /// </summary>
    /// <value>The size of the page.</value>
    public GraphicsSize PageSize { get; set; }

    /// <summary>
    /// Gets or sets the page offset.
    /// </summary>
    /// <value>The page offset.</value>
    public GraphicsPoint PageOffset { get; set; }

    /// <summary>
    /// Gets or sets the orientation.
    /// </summary>
    /// <value>The orientation.</value>
    public int Orientation { get; set; }

    /// <summary>
    /// Gets or sets the handle data.
    /// </summary>
    /// <value>The handle data.</value>
    protected PrintDataHandler HandleData { get; set; }
    #endregion public properties

    #region constructors/destructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Printing"/> class.
    /// </summary>
    protected Printing()
    {
    }

    #endregion constructors/destructors

  }

  /// <summary>
  /// Printing.
  /// </summary>
  [SupportedOSPlatform("windows")]
  public class WindowsPrinting : Printing
  {
    #region private constants

    /// <summary>
    /// The unit that the Graphics of a printed page uses by default is 1/100 inch, so page sizes
    /// are converted to that scale.
    /// </summary>
    private const double SYSTEM_DRAWING_GRAPHICS_COMPILER_DPI = 100.0;

    #endregion private constants

    #region constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="WindowsPrinting"/> class.
    /// </summary>
    /// <param name="printer">Printer name.</param>
    /// <param name="document">Document name.</param>
    /// <param name="page_size">Page size.</param>
    /// <param name="handle_data">Data callback handler.</param>
    public WindowsPrinting(string printer, string document, GraphicsSize page_size, PrintDataHandler handle_data)
    {
      this.PrinterName = printer;
      this.DocumentName = document;
      this.HandleData = handle_data;
      this.PageSize = page_size;
    }

    #endregion constructors

    #region public methods

    /// <inheritdoc/>
    public override void PrintData()
    {
#pragma warning disable  CA1416
      System.Drawing.Printing.PrintDocument doc = new System.Drawing.Printing.PrintDocument();
      doc.PrinterSettings.PrinterName = this.PrinterName;
      // An empty document name falls back to the localized "Page".
      doc.DocumentName = string.IsNullOrEmpty(this.DocumentName) ? Unix.Catalog.GetString("Page") : this.DocumentName;
      doc.PrintPage += (sender, e) =>
      {
        // Page units divided by 25.4 and multiplied by 100 give hundredths of an inch; for example
        // 2540 becomes 10000.
        double width = this.PageSize.Width / Printing.SYSTEM_DRAWING_PAGE_FORMAT * SYSTEM_DRAWING_GRAPHICS_COMPILER_DPI;
        double height = this.PageSize.Height / Printing.SYSTEM_DRAWING_PAGE_FORMAT * SYSTEM_DRAWING_GRAPHICS_COMPILER_DPI;

        using (var context = new SystemDrawingGraphicCompiler(e.Graphics))
        {
          using (var object3D = new
                 GraphicsCompiler(this.HandleData(
                  new GraphicsRectangle(0, 0, width, height), context), context))
          {
            object3D.TraverseVisualTree();
          }
        }
      };

      // The printer name is checked before printing, so an unknown printer throws instead of
      // printing to an unexpected one.
      if (doc.PrinterSettings.IsValid == true)
      {
        doc.Print();
      }
      else
      {
        throw new System.Exception(Unix.Catalog.GetString("Printer settings are invalid."));
      }
    }
    #endregion public methods
  }
}
