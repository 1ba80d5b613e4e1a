using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Reflection;
using PDFjet.NET;
using Obrinex.Common;
using Obrinex.Unix;
using Path = System.IO.Path;

namespace Obrinex.PdfLib
{

public class Layout
{
	// variables
	//--------------------------------------------------------------

	// Constants
	public const int NO_COLOR = -1;
	const double Tolerance = 0.1;

	//--------------------------------------------------------------
	// Layout functions

	string png_file = string.Empty; // global png file name
	#region Bitmap functions

	/// <param name="bitmap">The bitmap that will be added</param>
	public void AddHeaderBitmap (Bitmap bitmap, PdfPoint point)
	{
		// Defaults to the bitmap's own width, which gives a scale factor of 1.
		AddHeaderBitmap (bitmap, point, PdfBitmapScales.X, bitmap.Width);
	}

	/// <param name="bitmap">The bitmap that will be added</param>
	/// <param name="scale_type">Choose to adjust the size according the height or width</param>
	public void AddHeaderBitmap (Bitmap bitmap, PdfPoint point, PdfBitmapScales scale_type, double reference_length)
	{
		// Save bitmap
		png_file = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
		// PDFjet reads the image from a stream, so the bitmap is first written to a uniquely named
		// temp file.
		bitmap.Save (png_file, ImageFileType.PNG);
		
		// Create bounding box
		PdfRect rect = new PdfRect (point.X, point.Y, bitmap.Width, bitmap.Height);

		AddBitmap (rect, scale_type, reference_length, true);
	}

	public void AddFooterBitmap (Bitmap bitmap, PdfPoint point)
	{
		AddFooterBitmap (bitmap, point, PdfBitmapScales.X, bitmap.Width);
	}

	public void AddFooterBitmap (Bitmap bitmap, PdfPoint point, PdfBitmapScales scale_type, double reference_length)
	{
		// Save bitmap
		png_file = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
		bitmap.Save (png_file, ImageFileType.PNG);

		// Create bounding box
		PdfRect rect = new PdfRect (point.X, point.Y, bitmap.Width, bitmap.Height);

		AddBitmap (rect, scale_type, reference_length, true);
	}


	/// <summary>
	/// Add the given <see cref="Bitmap"/>.
	/// </summary>
	/// <remarks>As this function makes use of PdfPoint the bitmap is added to the top left corner.
	/// The bounding box can be accesed via <see cref="ImageBoundingBox"/>.
	/// </remarks>
	/// <param name="bitmap">The bitmap that will be added.</param>
	public bool AddBitmap (Bitmap bitmap, PdfPoint point)
	{
		// Save bitmap
		png_file = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
		bitmap.Save (png_file, ImageFileType.PNG);
		
		// Create bounding box
		PdfRect rect = new PdfRect (point.X, point.Y, bitmap.Width, bitmap.Height);

		return AddBitmap (rect, PdfBitmapScales.X, bitmap.Width, false);
	}

	/// <summary>
	/// Add the given bitmap.
	/// </summary>
	/// <param name='bitmap'>The bitmap that will be added.</param>
	/// <param name='scale_type'>Choose to adjust the size according the height or width.</param>
	public bool AddBitmap (Bitmap bitmap, PdfPoint point, PdfBitmapScales scale_type, double reference_length)
	{
		// Save bitmap
		png_file = Path.Combine (Path.GetTempPath (), Path.GetRandomFileName ());
		bitmap.Save (png_file, ImageFileType.PNG);
		
		// Create bounding box
		PdfRect rect = new PdfRect (point.X, point.Y, bitmap.Width, bitmap.Height);

		return AddBitmap (rect, scale_type, reference_length, false);
	}

	/// <param name="rect">The bounding box of the bitmap that will be added</param>
	/// <param name="scale_type">Choose to adjust the size according the height or width</param>
	bool AddBitmap (PdfRect rect, PdfBitmapScales scale_type, double reference_length, bool ignore_coordinates)
	{
		// The image reads from this stream, which is opened on the temp PNG that the public
		// overloads wrote into png_file just before calling this method.
		FileStream png_stream = new FileStream (png_file, FileMode.Open, FileAccess.Read);
		PDFjet.NET.Image image = new PDFjet.NET.Image (PDF, png_stream, PDFjet.NET.ImageType.PNG);
		png_stream.Close ();
		
		try {
			// The file is deleted once the image has been created from it. A failed delete is
			// ignored, and the finalizer tries again with the same png_file.
			File.Delete (png_file);
		} catch (Exception) {
		}
		
		// Scale keeps the aspect ratio. reference_length is the target width for X or the target
		// height for Y. For example, a 300×100 bitmap with X and 150 gives factor 0.5 and a box of
		// 150×50.
		double scale_factor = 0;
		switch (scale_type) {
		case PdfBitmapScales.Y:
			// width refers to height of bitmap
			scale_factor = (double)reference_length / rect.Height;
			break;
		case PdfBitmapScales.X:
			// width refers to width of bitmap
			scale_factor = (double)reference_length / rect.Width;
			break;
		}
		
		double width = rect.Width * scale_factor;
		double height = rect.Height * scale_factor;
		
		// Records the scaled box in layout coordinates, without margins, even when the bounds
		// check below refuses the image.
		ImageBoundingBox = new PdfRect (rect.X, rect.Y, width, height);
		
		// Header and footer images pass true here because they sit outside the inner area, for
		// example at Y = -20.
		if (!ignore_coordinates) {
			if (!CheckCoordinates (rect.X, rect.Y))
				return false;
			
			if (!CheckCoordinates (rect.X + width, rect.Y + height))
				return false;
		}
		
		// Layout coordinates are relative to the inner area, so the margins are added only when
		// placing the image on the page.
		image.SetPosition (rect.X + LeftMargin, rect.Y + UpperMargin);
		image.ScaleBy (scale_factor);
		
		if (!SimulateDrawing)
			image.DrawOn (CurrentPage);
		
		return true;
	}

	/// <value>The bounding box of a bitmap.</value>
	public PdfRect ImageBoundingBox { get; set; }

	#endregion

	// TableGlobals --------------------------------------

	// Table Header Region

	#region Table Header Region

	/// <summary>
	/// Creates a wrapper around the orginal struct. <see cref="ColumnWidthWrap"/>
	/// </summary>
	public struct HeaderColumn
	{
		/// <summary>
		/// Name of single header column.
		/// </summary>
		/// <returns>Name of header columm.</returns>
	    public string Name { get; set; }
		
	    /// <summary>
		/// Wrap type used to calculate the width of single header column.
		/// </summary>
		/// <returns>Wrap type.</returns>
		/// <seealso cref="ColumnWidthWrap"/>
	    public ColumnWidthWrap WrapType { get; set; }
	    
		/// <summary>
		/// Alignment of the string in a single header cell.
		/// </summary>
		/// <returns>Alignment type.</returns>
		/// <seealso cref="Alignment"/>
	    public Alignment Align { get; set; }
	    
	    /// <summary>
	    /// Creates header column.
	    /// </summary>
	    /// <param name="name">Name of single header column.</param>
	    /// <param name="wrap_type">Wrap type used to calculate the width of single header column.</param>
	    /// <param name="align">Alignment of the string in a single header cell.</param>
        public HeaderColumn (
			string name,
			ColumnWidthWrap wrap_type = ColumnWidthWrap.Normal, 
			Alignment align = Alignment.LEFT)
		{
			Name = name;
			WrapType = wrap_type;
			Align = align;
		}
	}

	private PdfTableStringCell[,] TableHeaderCells { get; set; }

	#endregion // Table Header Region

	private double[] TableColumnWidths { get; set; }
	/// <value>The border width of the table. This includes the header!</value>
	public double TableBorderWidth { get; set; } = 0.5;

	#region Table
	#region TablePosition
	/// <summary>
	/// Creates a struct that holds the page and the start position of a table.
	/// </summary>
	public struct TablePosition
	{
		/// <value>Page of table and / or header.</value>
		public int CurrentPage { get; set; }
		/// <value>Y start position of table.</value>
		public double YPosition { get; set; }
		/// <value>X start position of table.</value>
		public double XPosition { get; set; }
		
		/// <summary>
		/// Creates a struct that consists of page, y and x position.
		/// </summary>
		/// <param name="page">Page of table and / or header.</param>
		/// <param name="y">Y start position of table.</param>
		/// <param name="x">X start position of table.</param>
		public TablePosition (int page, double y, double x)
		{
			CurrentPage = page;
			YPosition = y;
			XPosition = x;
		}
	}
	#endregion // TablePosition
	
	#region TableHeaderType
	/// <summary>
	/// None is default and creates no header. Vertical moves date from the first column to the top.
	/// Horizontal default header with names of header cells from left to right.
	/// VerticalAndHorizontal as the name states is vertical and horizontal combined.
	/// </summary>
	public enum TableHeaderType
	{
		None = 0,
		Vertical = 1,
		Horizontal = 2,
		VerticalAndHorizontal = 3,
	}
	#endregion // TableHeaderType

	// Variables

	#region TableVariables
	// CreateTable variables
	IEnumerable<HeaderColumn> TableHeader { get; set; }
	IEnumerable<IEnumerable<string>> TableContent { get; set; }
	string TableName { get; set; }
	#endregion

	double YTableHeaderStart { get; set; }
	/// <value>The font color of the table.</value>
	public int TableFontColor { get; set; } = PdfColors.Black;
	/// <value>The background color of the table.</value>
	public int TableBackgroungColor { get; set; } = PdfColors.Transparence;
	/// <value>The background color of the table header.</value>
	public int TableHeaderBackgroungColor { get; set; } = PdfColors.Transparence;

	private CoreFont _table_font_type = CoreFont.HELVETICA;
	private CoreFont _table_header_font_type = CoreFont.HELVETICA_BOLD;

	/// <value>The font type for the table.</value>
	public CoreFont TableFontType {
		get {
			return _table_font_type;
		}
		set {
			// Each body font is paired with a bold counterpart for the header. Bold faces and
			// symbol fonts use themselves, and any other value falls back to Helvetica.
			switch (value) {
			case CoreFont.HELVETICA:
				_table_font_type = CoreFont.HELVETICA;
				_table_header_font_type = CoreFont.HELVETICA_BOLD;
				break;
			case CoreFont.COURIER:
				_table_font_type = CoreFont.COURIER;
				_table_header_font_type = CoreFont.COURIER_BOLD;
				break;
			case CoreFont.COURIER_BOLD:
				_table_font_type = CoreFont.COURIER_BOLD;
				_table_header_font_type = CoreFont.COURIER_BOLD;
				break;
			case CoreFont.COURIER_OBLIQUE:
				_table_font_type = CoreFont.COURIER_OBLIQUE;
				_table_header_font_type = CoreFont.COURIER_BOLD_OBLIQUE;
				break;
			case CoreFont.COURIER_BOLD_OBLIQUE:
				_table_font_type = CoreFont.COURIER_BOLD_OBLIQUE;
				_table_header_font_type = CoreFont.COURIER_BOLD_OBLIQUE;
				break;
			case CoreFont.HELVETICA_BOLD:
				_table_font_type = CoreFont.HELVETICA_BOLD;
				_table_header_font_type = CoreFont.HELVETICA_BOLD;
				break;
			case CoreFont.HELVETICA_OBLIQUE:
				_table_font_type = CoreFont.HELVETICA_OBLIQUE;
				_table_header_font_type = CoreFont.HELVETICA_BOLD_OBLIQUE;
				break;
			case CoreFont.HELVETICA_BOLD_OBLIQUE:
				_table_font_type = CoreFont.HELVETICA_BOLD_OBLIQUE;
				_table_header_font_type = CoreFont.HELVETICA_BOLD_OBLIQUE;
				break;
			case CoreFont.TIMES_ROMAN:
				_table_font_type = CoreFont.TIMES_ROMAN;
				_table_header_font_type = CoreFont.TIMES_BOLD;
				break;
			case CoreFont.TIMES_BOLD:
				_table_font_type = CoreFont.TIMES_BOLD;
				_table_header_font_type = CoreFont.TIMES_BOLD;
				break;
			case CoreFont.TIMES_ITALIC:
				_table_font_type = CoreFont.TIMES_ITALIC;
				_table_header_font_type = CoreFont.TIMES_BOLD_ITALIC;
				break;
			case CoreFont.TIMES_BOLD_ITALIC:
				_table_font_type = CoreFont.TIMES_BOLD_ITALIC;
				_table_header_font_type = CoreFont.TIMES_BOLD_ITALIC;
				break;
			case CoreFont.SYMBOL:
				_table_font_type = CoreFont.SYMBOL;
				_table_header_font_type = CoreFont.SYMBOL;
				break;
			case CoreFont.ZAPF_DINGBATS:
				_table_font_type = CoreFont.ZAPF_DINGBATS;
				_table_header_font_type = CoreFont.ZAPF_DINGBATS;
				break;
			default:
				_table_font_type = CoreFont.HELVETICA;
				_table_header_font_type = CoreFont.HELVETICA_BOLD;
				break;
			}
		}
	}

	TableHeaderType CurrentTableHeaderType { get; set; } = TableHeaderType.Horizontal;

	/// <value>The footer text o the left footer.</value>
	public string FooterLeftText { get; set; } = DefaultNames.Obrinex.ADDRESS;

	/// <value>The total number of pages the layouter created.</value>
	public int TotalPages { get; private set; } = 1;

	/// <value>The padding of the table. The top padding is less cause of distance between top border and text.</value>
	double TableTopCellPadding { get; set; } = 2;
	/// <value>The padding a the bottom borders.</value>
	double TableBottomCellPadding { get; set; } = 4;
	/// <value>The font size of the table font.</value>
	public double TableFontSize { get; set; } = 10;
	#endregion

	// Table Start------------------------------

	/// <summary>
	/// Wrap types used to calculate width of the single header column.
	/// </summary>
	public enum ColumnWidthWrap
	{
		/// <summary>
		/// The values act as relative weights in CreateColumnWidths. None gives a width of 0.
		/// </summary>
		None = 0, 
		ExtraSmall = 10, 
		Small = 20, 
		Normal = 40, 
		Wide = 60, 
		ExtraWide = 80
	}

	/// <summary>
	/// Alignment of the string in a table cell.
	/// </summary>
	public enum Alignment
	{
		LEFT = 0,
		/// <summary>
		/// The values match PDFjet's alignment constants, so an Alignment can be passed through as
		/// the library's alignment flag.
		/// </summary>
		CENTER = 1048576,
		RIGHT = 2097152,
		JUSTIFY = 3145728
	}

	/// <summary>
	/// Creates Layout with a new PDF file at the given position.
	/// </summary>
	/// <param name="page_size">Page size of new pages for the layout.</param>
	/// <param name="file_name">File name of the new PDF file.</param>
	public Layout (float[] page_size, string file_name)
	{
		SimulateDrawing = false;
		PageSize = page_size;
		LineDistance = 2;
		
		FileStream = new FileStream (file_name, FileMode.Create);
		PdfBuffer = new BufferedStream (FileStream);
		PDF = new PDFjet.NET.PDF (PdfBuffer);
		
		LeftMargin = 70;
		RightMargin = 30;
		UpperMargin = 40;
		LowerMargin = 30;
		
		// The first page exists as soon as the layout is built. CurrentPageCount and TotalPages
		// both start at 1 for it.
		AddNewPage ();
	}
	
	/// <summary>
	/// Removes file that might be used in the layouter.
	/// </summary>
	~Layout ()
	{
		try {
			if (!string.IsNullOrEmpty (png_file))
				new FileInfo (png_file).Delete ();
		} catch {}
	}

	/// <summary>
	/// Adds a new page to the current PDF file.
	/// </summary>
	public void AddNewPage ()
	{
		XPosition = 0;
		YPosition = 0;
		
		if (!SimulateDrawing) {
			// With SwitchMargin set, left and right margins are swapped on every new page after
			// the first one, so odd and even pages mirror each other. The check counts pages
			// already created, not the page about to be made.
			if (SwitchMargin && CurrentPageCount > 1) {
				double tmp_left = LeftMargin;
				double tmp_right = RightMargin;
				RightMargin = tmp_left;
				LeftMargin = tmp_right;
			}
			
			CurrentPage = new PDFjet.NET.Page (PDF, PageSize);
			CurrentPageCount++;
		}
		
		// Every new page resets the font to Helvetica 12 in black. Callers that need another font
		// must set it again after a page break.
		SetFont (PdfFontTypes.HELVETICA, 12, 0);
		
		PageWidth = PageSize [0];
		PageHeight = PageSize [1];
	}
	
	int CurrentPageCount { get; set; } = 1;
	
	/// <summary>
	/// Adds a new page that already every page normaly has. For us in future development.
	/// </summary>
	public void AddNewPageWithHeaderAndFooter ()
	{
		// TotalPages is raised before the footer is drawn, so the footer shows the number of the
		// new page.
		AddNewPage ();
		
		TotalPages++;
		AddHeaderAndFooter ();
		
		// Header and footer drawing move the position, so the cursor goes back to the top-left of
		// the inner area.
		XPosition = 0;
		YPosition = 0;
	}

	/// <summary>
	/// Adds a title to the page. Only fails when the string gets to long.
	/// </summary>
	/// <param name="title">The string that will be shown as title.</param>
	public double AddTitle (string title)
	{
		double size = 20;
		
		// Shrinks the title font by 0.5 points until the title fits in one line. The title is
		// measured as a single string.
		while (true)
		{
			SetFont (PdfFontTypes.HELVETICA_BOLD, size, PdfColors.Black);
			// The title is always drawn at Y = 30, and afterwards the cursor is set to 65 whatever
			// the title size was.
			YPosition = 30;
			XPosition = 0;
			if ( MeasureString(title) <= InnerPageWidth) {
				break;
			}
			size -= 0.5;
		};
		
		AddParagraph (title);
		YPosition = 65;
		
		return YPosition;
	}

	/// <summary>
	/// Adds the logo to the header (right side) and pagination to the footer.
	/// </summary>
	public void AddHeaderAndFooter ()
	{
		// The logo is scaled to 150 points wide and right-aligned in the inner area, 20 points
		// above it, inside the upper margin.
		AddHeaderBitmap (LoadLogo (), new PdfPoint (InnerPageWidth - 150, -20), PdfBitmapScales.X, 150);
		
		AddFooter ();
	}

	#region HeaderAndFooter
	/// <summary>
	/// Adds the footer at the left and the right side. The left side shows <see cref="FooterLeftText"/>,
	/// the right side shows the page number.
	/// </summary>
	private void AddFooter ()
	{
		SetFont (PdfFontTypes.HELVETICA, 6, PdfColors.Black);
		// The footer is drawn 3 points below the inner area, inside the lower margin. It uses the
		// header/footer overloads, which skip the bounds check.
		YPosition = InnerPageHeight + 3;
		
		AddFooter (FooterLeftText);
		
		string footer_right = string.Format (Catalog.GetString ("Page {0}"), TotalPages);
		AddFooter (footer_right, PdfTextAlignments.Right);
	}
	#endregion

	/// <value>The logo type of the header logotype.</value>
	public LogoType CurrentLogoType { get; set; }

	/// <summary>Gets the file name and the resource name of the current logo.</summary>
	/// <returns>Array where 0 is the file name and 1 the resource name.</returns>
	string[] MapLogotype ()
	{
		string resource_names = string.Empty;
		string file_names = string.Empty;
		switch (CurrentLogoType) {
		case Obrinex.PdfLib.LogoType.ApoIdent:
			file_names = @"Resources\apo_ident_logo.png";
			resource_names = @"PdfLib.Resources.apo_ident_logo.png";
			break;
		case Obrinex.PdfLib.LogoType.Obrinex:
			file_names = @"Resources\obrinex_logo.png";
			resource_names = @"PdfLib.Resources.obrinex_logo.png";
			break;
		case Obrinex.PdfLib.LogoType.Drarano:
			file_names = @"Resources\drarano_logo.png";
			resource_names = @"PdfLib.Resources.drarano_logo.png";
			break;
		}
		
		// An unknown logo type yields two empty names, so both load attempts in LoadLogo fail.
		return new string[] { file_names, resource_names };
	}

	/// <summary>
	/// Loads the logo from current directory and if no success loads it from assembly.
	/// </summary>
	private Bitmap LoadLogo ()
	{
		Bitmap logo;
		
		string[] file_names = MapLogotype ();
		
		try {
			// A file next to the working directory takes precedence over the embedded resource of
			// the same logo.
			logo = new Bitmap (file_names [0]);
		} catch (Exception) {
			logo = new Bitmap (Assembly.GetExecutingAssembly ().GetManifestResourceStream (file_names [1]));
		}
		return logo;
	}

	/// <summary>
	/// Saves the resulting PDF file after you finished adding.
	/// </summary>
	public void Save ()
	{
		// Order matters: PDFjet writes into the buffer, and the buffer then writes into the file,
		// so each is flushed before the one beneath it.
		PDF.Flush ();
		PdfBuffer.Flush ();
		FileStream.Flush ();
		// Make sure that the buffer and file stream are closed!
		PdfBuffer.Close ();
		FileStream.Dispose ();
	}

	#region layout properties
	/// <value>The PDF object.</value>
	public PDF PDF {
		get;
		private set;
	}
	
	/// <value>The buffer for the pdf file.</value>
	public BufferedStream PdfBuffer {
		get;
		private set;
	}
	
	FileStream FileStream {
		get;
		set;
	}
	
	/// <value>The variable to turn drawing off.</value>
	public bool SimulateDrawing {
		get;
		set;
	}
	
	/// <value>Page dimension of pages that will be added.</value>
	public float[] PageSize {
		get;
		set;
	}
	
	/// <value>The current page that was last added.</value>
	public Page CurrentPage {
		get;
		set;
	}
	#endregion
	
	#region layout dimensions
	/// <value>The left margin of the pages.</value>
	public double LeftMargin {
		get;
		set;
	}
	
	/// <value>The right margin of the page.</value>
	public double RightMargin {
		get;
		set;
	}
	
	/// <value>The upper margin of the page.</value>
	public double UpperMargin {
		get;
		set;
	}
	
	/// <value>The lower margin of the page.</value>
	public double LowerMargin {
		get;
		set;
	}
	
	/// <value>The page width of pages.</value>
	public double PageWidth {
		get;
		set;
	}
	
	/// <value>The page height of pages.</value>
	public double PageHeight {
		get;
		set;
	}
	
	/// <value>The variable that makes it possible to switch margins from even to odd pages to create better printing results.</value>
	public bool SwitchMargin {
		get;
		set;
	}
	#endregion
	
	#region inner layout dimensions
	/// <value>The pagewidth minus left and right margins. This is the distance to draw within.</value>
	public double InnerPageWidth { get { return PageWidth - LeftMargin - RightMargin; } }
	
	/// <value>The pageheight minus upper and lower margins. This is the distance to draw within.</value>
	public double InnerPageHeight { get { return PageHeight - UpperMargin - LowerMargin; } }
	#endregion
	
	#region TextFormatting

	#region fonts
	PDFjet.NET.Font CurrentFont { get; set; }
	
	int FontColor { get; set; }
	
	double FontSize { get; set; }

	/// <summary>
	/// Sets the font that is used for drawing text.
	/// </summary>
	/// <param name="font_type">The font type.</param>
	/// <param name="font_size">The font size.</param>
	/// <param name="font_color">The font color.</param>
	public void SetFont (CoreFont font_type, double font_size, int font_color)
	{
		// StringWidth results depend on this font, so measurements made before a font change do
		// not match text drawn after it.
		CurrentFont = new PDFjet.NET.Font (PDF, font_type);
		CurrentFont.SetSize (font_size);
		FontColor = font_color;
		FontSize = font_size;
	}
	#endregion
	
	/// <value>The distance between two lines of a paragraph.</value>
	public double LineDistance { get; set; }
	
	/// <value>The X position to draw for streams, lists and other things.</value>
	public double XPosition { get; set; }
	
	/// <value>The Y position to draw for streams, lists and other things.</value>
	public double YPosition { get; set; }
	
	/// <summary>
	/// Increases the YPosition by the given value.
	/// </summary>
	/// <param name="feed">The value of distance the Y position has to be increased.</param>
	public void Feed (double feed)
	{
		YPosition += feed;
	}
	#endregion
	
	#region save results of drawing functions

	/// <value>The bounding box of a rectangle.</value>
	public PdfRect HorizontalLineBoundingBox { get; set; }
	
	/// <value>The bounding box of a rectangle.</value>
	public PdfRect VerticalLineBoundingBox { get; set; }

	/// <value>The bounding box of a paragraph.</value>
	public PdfRect ParagraphBoundingBox { get; set; }
	#endregion
	
	#region Line functions
	/// <summary>
	/// Checks if you want to write out of bounds.
	/// </summary>
	/// <param name="x">X value that you would like to check.</param>
	/// <param name="y">Y value that you would like to check.</param>
	/// <returns><c>false</c> if the position is not possible.</returns>
	public bool CheckCoordinates (double x, double y)
	{
		// Coordinates are relative to the inner area, from 0 to InnerPageWidth/Height. A 0.1-point
		// tolerance lets shapes that end exactly on an edge pass despite rounding.
		if (x < 0 - Tolerance || x > InnerPageWidth + Tolerance) {
			return false;
		}
		
		if (y < 0 - Tolerance || y > InnerPageHeight + Tolerance) {
			return false;
		}
		return true;
	}
	#endregion
	
	#region rectangle functions
	// header rectangles
	public void AddHeaderRectangle (
		PdfRect rect,
		double line_width,
		int line_color)
	{
		AddRectangle (rect, line_width, line_color, NO_COLOR, true);
	}
	
	public void AddHeaderRectangle (
		PdfRect rect,
		int fill_color)
	{
		AddRectangle (rect, NO_COLOR, NO_COLOR, fill_color, true);
	}
	
	private void AddHeaderRectangle (
		PdfRect rect,
		double line_width,
		int line_color,
		int fill_color)
	{
		AddRectangle (rect, line_width, line_color, fill_color, true);
	}

	// footer rectangles
	public void AddFooterRectangle (
		PdfRect rect,
		double line_width,
		int line_color)
	{
		AddRectangle (rect, line_width, line_color, NO_COLOR, true);
	}
	
	public void AddFooterRectangle (
		PdfRect rect,
		int fill_color)
	{
		AddRectangle (rect, NO_COLOR, NO_COLOR, fill_color, true);
	}
	
	private void AddFooterRectangle (
		PdfRect rect,
		double line_width,
		int line_color,
		int fill_color)
	{
		AddRectangle (rect, line_width, line_color, fill_color, true);
	}
	
	public bool AddRectangle (
		PdfRect rect,
		double line_width,
		int line_color)
	{
		return AddRectangle (rect, line_width, line_color, NO_COLOR);
	}
	
	public bool AddRectangle (
		PdfRect rect,
		int fill_color)
	{
		return AddRectangle (rect, NO_COLOR, NO_COLOR, fill_color);
	}

	public bool AddRectangle (
		PdfRect rect,
		double line_width,
		int line_color,
		int fill_color)
	{
		return AddRectangle (rect, line_width, line_color, fill_color, false);
	}
	#endregion
	bool AddRectangle (
		PdfRect rect,
		double line_width,
		int line_color,
		int fill_color,
		bool ignore_coordinates)
	{
		if (!ignore_coordinates) {
			if (!CheckCoordinates (rect.X, rect.Y))
				return false;
			
			if (!CheckCoordinates (rect.X + rect.Width, rect.Y + rect.Height))
				return false;
		}
		
		PDFjet.NET.Path path = null;
		
		// The fill is drawn first and the outline on top, so the border is not covered by the
		// fill.
		if (fill_color != NO_COLOR) {
			path = new PDFjet.NET.Path ();
			path.Add (new PDFjet.NET.Point (rect.X + LeftMargin, rect.Y + UpperMargin));
			path.Add (new PDFjet.NET.Point (rect.X + LeftMargin + rect.Width, rect.Y + UpperMargin));
			path.Add (new PDFjet.NET.Point (rect.X + LeftMargin + rect.Width,
			                                rect.Y + UpperMargin + rect.Height));
			path.Add (new PDFjet.NET.Point (rect.X + LeftMargin, rect.Y + UpperMargin + rect.Height));
			
			path.SetClosePath (true);
			path.SetFillShape (true);
			path.SetColor (fill_color);
			path.SetWidth (0);
			
			if (!SimulateDrawing)
				path.DrawOn (CurrentPage);
		}
		
		// The outline is inset by half the line width, so the stroke stays inside rect instead of
		// straddling its edge. For example, width 2 on a 100-wide rect draws the path from 1 to
		// 99.
		if (line_width > 0 && line_color != NO_COLOR) {
			path = new PDFjet.NET.Path ();
			double half_line_width = line_width / 2;
			path.Add (new PDFjet.NET.Point (
				rect.X + LeftMargin + half_line_width,
				rect.Y + UpperMargin + half_line_width));
			path.Add (new PDFjet.NET.Point (
				rect.X + LeftMargin + rect.Width - half_line_width,
				rect.Y + UpperMargin + half_line_width));
			path.Add (new PDFjet.NET.Point (
				rect.X + LeftMargin + rect.Width - half_line_width,
				rect.Y + UpperMargin + rect.Height - half_line_width));
			path.Add (new PDFjet.NET.Point (
				rect.X + LeftMargin + half_line_width,
				rect.Y + UpperMargin + rect.Height - half_line_width));
			
			path.SetClosePath (true);
			path.SetFillShape (false);
			path.SetColor (line_color);
			path.SetWidth (line_width);
			
			if (!SimulateDrawing)
				path.DrawOn (CurrentPage);
		}
		
		return true;
	}
	
	#region circle functions
	/// <summary>
	/// Adds a (hollow) circle to the page.
	/// </summary>
	/// <returns><c>true</c> if circle was inside page.</returns>
	/// <param name="center">The center of the circle.</param>
	/// <param name="radius">The radius of the circle.</param>
	/// <param name="line_width">The value of the width of the outer line of the circle. A line width > 0 is needed to for the circle to be visible.</param>
	/// <param name="line_color">The PDFColor of the outer line of the circle. Has to be a valid PDFColor.</param>
	/// <param name="fill_color">The PDFColor of the inside of the circle. Has to be a valid PDFColor.</param>
	public bool AddCircle (
		PdfPoint center,
		double radius,
		double line_width,
		int line_color,
		int fill_color,
		bool ignore_coordinates)
	{
		if (!ignore_coordinates) {
			double left_up_x = center.X - radius;
			double left_up_y = center.Y - radius;
			
			double right_down_x = center.X + radius;
			double right_down_y = center.Y + radius;
			
			if (!CheckCoordinates (left_up_x, left_up_y))
				return false;
			
			if (!CheckCoordinates (right_down_x, right_down_y))
				return false;
		}
		
		PDFjet.NET.Point point = null;
		
		// draw filling
		point = new PDFjet.NET.Point (center.X + LeftMargin, center.Y + UpperMargin);
		point.SetRadius (radius);
		point.SetFillShape (true);
		point.SetColor (fill_color);
		point.SetLineWidth (0f);
		
		if (!SimulateDrawing)
			point.DrawOn (CurrentPage);
		
		// draw hollow line
		if (line_width > 0) {
			
			point = new PDFjet.NET.Point (center.X + LeftMargin, center.Y + UpperMargin);
			// The radius is reduced by half the line width so the outer edge of the stroke meets
			// the requested radius.
			point.SetRadius (radius - line_width / 2);
			point.SetFillShape (false);
			point.SetColor (line_color);
			point.SetLineWidth (line_width);
			
			if (!SimulateDrawing)
				point.DrawOn (CurrentPage);
		}
		
		return true;
	}
	#endregion

	#region line functions
	/// <summary>
	/// Adds a line between to point to the page.
	/// </summary>
	/// <returns><c>true</c> if circle was inside page.</returns>
	/// <param name="start">Start point.</param>
	/// <param name="end">End point.</param>
	/// <param name="line_width">The value of the width of the line.</param>
	/// <param name="line_color">The PDFColor of the line. Has to be a valid PDFColor.</param>
	public bool AddAnyLine (
		PdfPoint start,
		PdfPoint end,
		double line_width,
		int line_color,
		bool ignore_coordinates)
	{
		PDFjet.NET.Line line = null;
		
		// draw hollow line
		if (line_width > 0) {
			line = new PDFjet.NET.Line (start.X + LeftMargin, start.Y + UpperMargin,
			end.X + LeftMargin, end.Y + UpperMargin);
			line.SetColor (line_color);
			line.SetWidth (line_width);
			
			if (!SimulateDrawing)
				line.DrawOn (CurrentPage);
		}
		
		return true;
	}
	#endregion
	
	#region horizonal line functions
	public void AddHeaderHorizontalLine (
		double x,
		double y,
		double width,
		double line_width)
	{
		AddHorizontalLine (x, y, width, line_width, 0, true);
	}

	public void AddHeaderHorizontalLine (
		double x,
		double y,
		double width,
		double line_width,
		int line_color)
	{
		AddHorizontalLine (x, y, width, line_width, line_color, true);
	}

	public void AddFooterHorizontalLine (
		double x,
		double y,
		double width,
		double line_width)
	{
		AddHorizontalLine (x, y, width, line_width, 0, true);
	}

	public void AddFooterHorizontalLine (
		double x,
		double y,
		double width,
		double line_width,
		int line_color)
	{
		AddHorizontalLine (x, y, width, line_width, line_color, true);
	}

	public bool AddHorizontalLine (
		double x,
		double y,
		double width,
		double line_width)
	{
		return AddHorizontalLine (x, y, width, line_width, 0, false);
	}

	public bool AddHorizontalLine (
		double x,
		double y,
		double width,
		double line_width,
		int line_color)
	{
		return AddHorizontalLine (x, y, width, line_width, line_color, false);
	}

	bool AddHorizontalLine (
		double x,
		double y,
		double width,
		double line_width,
		int line_color,
		bool ignore_coordinates)
	{
		double half_line_width = line_width / 2;
		if (!ignore_coordinates) {
			// The vertical extent checked includes half the line width above and below y, because
			// the stroke is centred on the line.
			if (!CheckCoordinates (x, y - half_line_width))
				return false;
			
			if (!CheckCoordinates (x + width, y + half_line_width))
				return false;
		}
		
		// NO_COLOR draws nothing and leaves the previous bounding box in place. The position check
		// still applies.
		if (line_color != NO_COLOR) {
			PDFjet.NET.Line line = new PDFjet.NET.Line (x + LeftMargin, y + UpperMargin, x + LeftMargin + width, y + UpperMargin);
			line.SetWidth (line_width);
			line.SetColor (line_color);
			
			if (!SimulateDrawing)
				line.DrawOn (CurrentPage);

			HorizontalLineBoundingBox = new PdfRect (x, y - half_line_width, width, 2 * half_line_width);
		}
		
		return true;
	}
	#endregion
	
	#region vertical line functions
	#region filling line functions
	public void AddHeaderVerticalLine (
		double x,
		double y,
		double width,
		double line_width)
	{
		AddVerticalLine (x, y, width, line_width, 0, true);
	}
	
	public void AddHeaderVerticalLine (
		double x,
		double y,
		double width,
		double line_width,
		int line_color)
	{
		AddVerticalLine (x, y, width, line_width, line_color, true);
	}
	
	public void AddFooterVerticalLine (
		double x,
		double y,
		double width,
		double line_width)
	{
		AddVerticalLine (x, y, width, line_width, 0, true);
	}
	
	public void AddFooterVerticalLine (
		double x,
		double y,
		double width,
		double line_width,
		int line_color)
	{
		AddVerticalLine (x, y, width, line_width, line_color, true);
	}
	
	public bool AddVerticalLine (
		double x,
		double y,
		double width,
		double line_width)
	{
		return AddVerticalLine (x, y, width, line_width, 0, false);
	}

	public bool AddVerticalLine (
		double x,
		double y,
		double width,
		double line_width,
		int line_color)
	{
		return AddVerticalLine (x, y, width, line_width, line_color, false);
	}
	#endregion

	bool AddVerticalLine (
		double x,
		double y,
		double width,
		double line_width,
		int line_color,
		bool ignore_coordinates)
	{
		double half_line_width = line_width / 2;
		if (!ignore_coordinates) {
			// Same as the horizontal case, but the width parameter here is the line's length along
			// Y.
			if (!CheckCoordinates (x - half_line_width, y))
				return false;
			
			if (!CheckCoordinates (x + half_line_width, y + width))
				return false;
		}
		
		if (line_color != NO_COLOR) {
			PDFjet.NET.Line line = new PDFjet.NET.Line (x + LeftMargin, y + UpperMargin, x + LeftMargin, y + UpperMargin + width);
			line.SetWidth (line_width);
			line.SetColor (line_color);
			
			if (!SimulateDrawing)
				line.DrawOn (CurrentPage);

			VerticalLineBoundingBox = new PdfRect (x - half_line_width, y, 2 * half_line_width, width);
		}
		
		return true;
	}

	#endregion

	#region long table functions
	public int CreateLongTable (IEnumerable<string> table_header, IEnumerable<string[]> table_content, string table_name, TableHeaderType table_header_type, double y_pos_table, bool switch_margin)
	{
		IEnumerable<HeaderColumn> table_columns = 
			from x in table_header
		select new HeaderColumn (x);

		return CreateLongTable (table_columns, table_content, table_name, table_header_type, y_pos_table, switch_margin);

	}

	/// <summary>
	/// Creates a long table that gets splitted over pages.
	/// </summary>
	/// <param name="table_header">The header of the table as string.</param>
	/// <param name="table_content">The content of the table.</param>
	/// <param name="table_name">The name of the table which is put above the table.</param>
	/// <param name="table_header_type">The type of header. Stated as enum.</param>
	/// <param name="y_pos_table">The y position table is supposed to begin.</param>
	/// <param name="switch_margin">The bool for switching the left and right margins on even and odd pages.</param>
	public int CreateLongTable (IEnumerable<HeaderColumn> table_header, IEnumerable<IEnumerable<string>> table_content, string table_name, TableHeaderType table_header_type, double y_pos_table, bool switch_margin)
	{
		TableHeader = table_header;
		TableName = table_name;
		YPosition = y_pos_table;
		SwitchMargin = switch_margin;
		TableContent = table_content;
		CurrentTableHeaderType = table_header_type;
		
		if (!string.IsNullOrEmpty (TableName)) {
			// The table title uses the header font two points larger than the table font. The
			// cursor then moves down by the font size plus 10.
			SetFont (_table_header_font_type, TableFontSize + 2, TableFontColor);
			AddParagraph (TableName);
			int space = 10;
			YPosition += TableFontSize + space;
		}
		
		List<HeaderColumn> tableHeaderConvert = TableHeader.ToList ();
		// The column count comes from the header, so every row must provide at least this many
		// entries.
		int header_columns = tableHeaderConvert.Count ();
		
		var wrap_types = from x in tableHeaderConvert
			select x.WrapType;
		
		TableColumnWidths = CreateColumnWidths (wrap_types.ToArray ());
		
		// For Vertical or None, TableHeaderCells is not rebuilt here, and CreateLongListTable does
		// not draw it either.
		switch (table_header_type) {
		case TableHeaderType.Horizontal:
		case TableHeaderType.VerticalAndHorizontal:
			TableHeaderCells = new PdfTableStringCell[1, header_columns];
			for (int i = 0; i < header_columns; i++) {
				TableHeaderCells [0, i] = CreateCell (tableHeaderConvert.ElementAt (i).Name);
				TableHeaderCells [0, i].FontType = _table_header_font_type;
				TableHeaderCells [0, i].BackgroundColor = TableHeaderBackgroungColor;
			}
			break;
		}
		
		return CreateLongListTable ();
	}
	
	/// <summary>
	/// Draws the table header and then one row at a time from the given row index. When a row
	/// throws PdfLayoutException, the rest of the rows go onto a new page through
	/// AppendLongListTablePage. That method calls back into this one, so the return value is the
	/// number of extra pages the table needed; zero means it fitted on the current page.
	/// </summary>
	int CreateLongListTable (int index = 0, bool page_break = false)
	{
		// Index 0 only ever happens on the first call. Continuation pages get their header and
		// footer from AddNewPageWithHeaderAndFooter instead.
		if (index == 0) {
			// draw header and footer because we start new pdf file
			XPosition = 0;
			// AddHeaderAndFooter moves YPosition down to the footer line, so the table's start
			// position is saved here and restored after it.
			double cur_ypos = YPosition;
			AddHeaderAndFooter ();
			YPosition = cur_ypos;
			
			// save y position: needed for paging
			YTableHeaderStart = YPosition;
		}
		
		// After a page break, the header is redrawn at the same Y the table started at on the
		// first page. That keeps every page of the table aligned to one top edge.
		if (page_break) {
			System.Console.WriteLine ("Page break");
			YPosition = YTableHeaderStart;
		}
		
		// Draw/Create table header
		switch (CurrentTableHeaderType) {
		case TableHeaderType.Horizontal:
		case TableHeaderType.VerticalAndHorizontal:
			PdfTable header_table = new PdfTable (this, TableHeaderCells, TableColumnWidths.ToArray (), TableTopCellPadding, TableBottomCellPadding, TableBorderWidth);
			YPosition = header_table.Draw (0, YPosition, PdfColors.Black);
			break;
		}
		
		// Stays -1 unless a row fails to fit. Otherwise it holds the index of the first row that
		// must move to the next page.
		int temp_index = -1;
		int content_columns = TableColumnWidths.Length;
		
		// Fill table with content
		for (int i = index; i < TableContent.Count (); i++) {
			try {
				IEnumerable<string> content_row = TableContent.ElementAt (i);
				
				PdfTableStringCell[,] content_lines = new PdfTableStringCell[1, content_columns];
				
				for (int j = 0; j < content_columns; j++) {
					// Every row must have at least as many entries as there are header columns, or
					// ElementAt throws. Extra entries are ignored.
					content_lines [0, j] = CreateCell (content_row.ElementAt (j));
				}
				
				switch (CurrentTableHeaderType)  {
				case TableHeaderType.Vertical:
				case TableHeaderType.VerticalAndHorizontal:
					// With a vertical header, the first column of every row takes the header font
					// instead of a separate header cell.
					content_lines [0, 0].FontType = _table_header_font_type;
					break;
				}
				
				// The bottom padding here is 2 less than the header's. With the defaults, that is
				// 2 for rows against 4 for the header.
				PdfTable content_line = new PdfTable (this, 
					content_lines, 
					TableColumnWidths,
					TableTopCellPadding,
					TableBottomCellPadding - 2,
					TableBorderWidth);
				
				YPosition = content_line.Draw (0, YPosition, PdfColors.Black);
			} catch (PdfLayoutException) {
				// A row that does not fit even at the top of a fresh continuation page never will.
				if (page_break && i == index)
					throw;
				temp_index = i;
				break;
			}
		}

		int remaining_data = 0;
		if (temp_index != -1) {
			// The 1 counts the page that was just opened. The recursion adds one more for every
			// further page the remaining rows spill onto.
			remaining_data = 1 + AppendLongListTablePage (temp_index);
		}

		return remaining_data;
	}

	/// <summary>
	/// Generates pure double widths out of wrap types to fit into InnerPageWidth.
	/// </summary>
	/// <returns>Array of double widths. A normal wrap type is forty.</returns>
	/// <param name="table_column_wrap">Array with wrap types.</param>
	double[] CreateColumnWidths (ColumnWidthWrap[] table_column_wrap)
	{
		// Columns marked None keep their slot in the result with a width of 0, so the result
		// stays aligned to the wraps by position.
		double[] temp_column_widths = new double[table_column_wrap.Length];
		
		// Count how many normals are there
		int count_normal = table_column_wrap.Count (x => x == ColumnWidthWrap.Normal);
		int count_small = table_column_wrap.Count (x => x == ColumnWidthWrap.Small);
		int count_wide = table_column_wrap.Count (x => x == ColumnWidthWrap.Wide);
		int count_extra_small = table_column_wrap.Count (x => x == ColumnWidthWrap.ExtraSmall);
		int count_extra_wide = table_column_wrap.Count (x => x == ColumnWidthWrap.ExtraWide);
		
		double count_extra_small_width = (int)ColumnWidthWrap.ExtraSmall * count_extra_small;
		double count_small_width = (int)ColumnWidthWrap.Small * count_small;
		double count_normal_width = (int)ColumnWidthWrap.Normal * count_normal;
		double count_wide_width = (int)ColumnWidthWrap.Wide * count_wide;
		double count_extra_wide_width = (int)ColumnWidthWrap.ExtraWide * count_extra_wide;
		// Each column gets a share of the usable width proportional to its wrap value. For
		// example, Small, Normal, Normal gives a sum of 100; with max_page_width 490, each Normal
		// column is 40/100 × 490 = 196 and the Small one is 98.
		double sum_of_wraps = table_column_wrap.Sum (x => (int)x);
		// Keeps 5 points of slack below the inner width, so the sum of the columns stays below
		// InnerPageWidth.
		double max_page_width = InnerPageWidth - 5;
		
		for (int i = 0; i < temp_column_widths.Length; i++) {
			// Calculate the normal width between in double
			switch (table_column_wrap [i]) {
			case ColumnWidthWrap.ExtraSmall:
				// count × value / sum × width / count reduces to value / sum × width. The count
				// can never be zero here, because this branch only runs when at least one column
				// of that wrap exists.
				temp_column_widths [i] = count_extra_small_width / sum_of_wraps * max_page_width / count_extra_small;
				break;
			case ColumnWidthWrap.Small:
				temp_column_widths [i] = count_small_width / sum_of_wraps * max_page_width / count_small;
				break;
			case ColumnWidthWrap.Normal:
				temp_column_widths [i] = count_normal_width / sum_of_wraps * max_page_width / count_normal;
				break;
			case ColumnWidthWrap.Wide:
				temp_column_widths [i] = count_wide_width / sum_of_wraps * max_page_width / count_wide;
				break;
			case ColumnWidthWrap.ExtraWide:
				temp_column_widths [i] = count_extra_wide_width / sum_of_wraps * max_page_width / count_extra_wide;
				break;
			case ColumnWidthWrap.None:
				temp_column_widths [i] = 0;
				break;
			}
		}
		
		//check if new widths meet limitations; if not throw exception.
		if (temp_column_widths.Sum () > InnerPageWidth)
			throw new Exception ("Table wrapped wrong");
		
		return temp_column_widths;
	}
	
	PdfTableStringCell CreateCell (string value)
	{
		return new PdfTableStringCell (value) {
			FontSize = TableFontSize,
			FontColor = TableFontColor,
			BackgroundColor = TableBackgroungColor,
			FontType = TableFontType
		};
	}

	/// <summary>
	/// Opens a page with header, footer and a raised TotalPages, then continues the table from the
	/// row that did not fit.
	/// </summary>
	int AppendLongListTablePage (int index)
	{
		AddNewPageWithHeaderAndFooter ();
		return CreateLongListTable (index, true);
	}
	#endregion

	#region complex paragraph functions
	/// <summary>
	/// Classifies a lexer term by its first and last character; the checks run in this order, so
	/// "(" wins over ")". A tab is measured as four spaces, and a newline has zero width and no
	/// content.
	/// </summary>
	PdfTerm GetTerm (string text)
	{
		PdfTermtypes new_type = PdfTermtypes.Word;
		if (text.StartsWith ("("))
			new_type = PdfTermtypes.OpeningBracket;
		else if (text.EndsWith (")"))
			new_type = PdfTermtypes.ClosingBracket;
		else if (text.EndsWith ("\n"))
			new_type = PdfTermtypes.NewLine;
		else if (text.EndsWith ("\t"))
			new_type = PdfTermtypes.Tabulator;
		else if (text.Trim () == string.Empty)
			new_type = PdfTermtypes.WhiteSpace;
		
		double new_width = 0;
		string new_content = string.Empty;
		if (new_type != PdfTermtypes.NewLine) {
			if (new_type == PdfTermtypes.Tabulator)
				new_content = "    ";
			else
				new_content = text;
			
			new_width = MeasureString (new_content);
		}
		
		return new PdfTerm { TermType = new_type, Content = new_content, Width = new_width };
	}

	void PrintTerms (List<PdfTerm> terms)
	{
		foreach (PdfTerm term in terms) {
			System.Console.WriteLine (term.TermType.ToString () + " Length: " + term.Width.ToString () + " Content: <<" + term.Content + ">>");
			System.Console.Read ();
		}
	}
	
	/// <summary>
	/// Splits text into terms: runs of non-space characters, whitespace runs, single tabs and
	/// newlines, and bracket groups. A null or empty text yields an empty list.
	/// </summary>
	List<PdfTerm> Lexer (string text)
	{
		if (string.IsNullOrEmpty (text))
			text = string.Empty;
		
		List<PdfTerm> terms = new List<PdfTerm> ();
		
		bool inside_bracket = false;
		bool inside_ws = false;
		bool outside_ws = false;
		StringBuilder sb = new StringBuilder ();
		
		for (int i = 0; i < text.Length; i++) {
			
			switch (text [i]) {
			
			// A space starts a whitespace term unless we are already inside one or inside a
			// bracket. Inside a bracket, spaces stay part of the bracket term, so a bracketed
			// phrase is kept as one piece up to the next special character.
			case ' ':
				if (inside_bracket || inside_ws)
					sb.Append (text [i]);
				else {
					inside_bracket = false;
					inside_ws = true;
					outside_ws = false;
					if (sb.ToString ().Length > 0)
						terms.Add (GetTerm (sb.ToString ()));
					sb = new StringBuilder ();
					sb.Append (text [i]);					
				}
				break;
				
			// Tab and newline always stand as their own one-character terms.
			case '\t':
				inside_bracket = false;
				inside_ws = false;
				outside_ws = false;
				if (sb.ToString ().Length > 0)
					terms.Add (GetTerm (sb.ToString ()));
				sb = new StringBuilder ();
				sb.Append (text [i]);
				break;
				
			case '\n':
				inside_bracket = false;
				inside_ws = false;
				outside_ws = false;
				if (sb.ToString ().Length > 0)
					terms.Add (GetTerm (sb.ToString ()));
				sb = new StringBuilder ();
				sb.Append (text [i]);
				break;
			
			// An opening bracket always starts a new term. GetTerm then classifies it as
			// OpeningBracket because of its first character.
			case '(':
				inside_bracket = true;
				inside_ws = false;
				outside_ws = false;
				if (sb.ToString ().Length > 0)
					terms.Add (GetTerm (sb.ToString ()));
				sb = new StringBuilder ();
				sb.Append (text [i]);
				break;
				
			// A ")" right after whitespace is glued onto that whitespace term, so GetTerm sees a
			// text ending in ")" and makes it a ClosingBracket. Otherwise ")" starts a new term of
			// its own.
			case ')':
				if (inside_ws && !inside_bracket) {
					sb.Append (text [i]);
					terms.Add (GetTerm (sb.ToString ()));
					sb = new StringBuilder ();
				} else {
					if (sb.ToString ().Length > 0)
						terms.Add (GetTerm (sb.ToString ()));
					sb = new StringBuilder ();
					sb.Append (text [i]);
				}
				
				inside_bracket = false;
				inside_ws = false;
				outside_ws = false;
				break;
				
			default:
				
				// The first non-special character after anything else starts a new word. Following
				// characters are appended to that word until a special character appears.
				if (!outside_ws) {
					inside_bracket = false;
					inside_ws = false;
					outside_ws = true;					
					if (sb.ToString ().Length > 0)
						terms.Add (GetTerm (sb.ToString ()));
					sb = new StringBuilder ();
					sb.Append (text [i]);					
				} else {
					sb.Append (text [i]);
				}
				break;
			}
		}
		
		// Flushes the last term, since the loop only emits a term when the next one begins.
		if (sb.ToString ().Length > 0)
			terms.Add (GetTerm (sb.ToString ()));
		
		return terms;
	}

	// long function (not as bad as the drawing/agglomerating...)
	List<List<PdfTerm>> GenerateLines (List<PdfTerm> terms, double paragraph_width)
	{
		List<List<PdfTerm>> lines = new List<List<PdfTerm>> ();
		List<PdfTerm> sentence = new List<PdfTerm> ();
		double sentence_width = 0;
		
		for (int i = 0; i < terms.Count; i++) {
			
			switch (terms [i].TermType) {
			
			case PdfTermtypes.NewLine:
				lines.Add (sentence);
				sentence = new List<PdfTerm> ();
				sentence_width = 0;
				break;
				
			// Whitespace is never a reason to break a line. It is added even if it overflows, and
			// TrimLinesRight later removes it from line ends.
			case PdfTermtypes.WhiteSpace:
			case PdfTermtypes.Tabulator:
				sentence_width += terms [i].Width;
				sentence.Add (terms [i]);
				break;
				
			case PdfTermtypes.Word:
				// term width is wider than paragraph
				if (terms [i].Width > paragraph_width) {
					string string_in_pieces = string.Empty;
					string term_string = terms [i].Content;
					for (int j = 0; j < term_string.Length; j++) {
						char c = term_string [j];
						
						double new_width = MeasureString (c.ToString ());
						
						// The test is strict less-than, so a character that would exactly fill the
						// line moves to the next line.
						if ((sentence_width + new_width) < paragraph_width) {
							string_in_pieces += c;
							sentence_width += new_width;
						} else {
							if (string_in_pieces.Length > 0) {
								PdfTerm word = new PdfTerm ();
								word.Content = string_in_pieces;
								word.Width = MeasureString (string_in_pieces);
								word.TermType = PdfTermtypes.Word;
								sentence.Add (word);
							}
							
							lines.Add (sentence);
							sentence = new List<PdfTerm> ();
							
							string_in_pieces = c.ToString ();
							sentence_width = new_width;
						}
					}
					
					if (string_in_pieces.Length > 0) {
						PdfTerm word = new PdfTerm ();
						word.Content = string_in_pieces;
						word.Width = MeasureString (string_in_pieces);
						word.TermType = PdfTermtypes.Word;
						sentence.Add (word);
					}
				} else
				// term width fits, but not wether the sentence is complete
				if (terms [i].Width + sentence_width > paragraph_width) {
					lines.Add (sentence);
					sentence = new List<PdfTerm> ();
					
					sentence.Add (terms [i]);
					sentence_width = terms [i].Width;
				} else {
					sentence.Add (terms [i]);
					sentence_width += terms [i].Width;
				}
				break;
				
			// Tries to keep a whole bracket group on one line. It scans forward to the matching
			// closing bracket, counting nesting, and stops at a newline.
			case PdfTermtypes.OpeningBracket:
				
				int counter = 1;
				List<PdfTerm> temp = new List<PdfTerm> ();
				temp.Add (terms [i]);
				
				// internal temp sentence
				for (int j = i + 1; j < terms.Count; j++) {
					if (terms [j].TermType == PdfTermtypes.OpeningBracket)
						counter++;
					
					if (terms [j].TermType == PdfTermtypes.ClosingBracket)
						counter--;
					
					if (terms [j].TermType == PdfTermtypes.NewLine)
						break;
					
					temp.Add (terms [j]);
					
					if (counter == 0)
						break;
				}
				
				// A group is only treated as a unit when its brackets balance before a newline.
				// Otherwise only the opening term is placed, like a word.
				if (counter == 0) {
					double bracket_width = 0;
					foreach (PdfTerm t in temp) {
						bracket_width += t.Width;
					}
					
					// A group wider than the paragraph cannot be kept together. Only its opening
					// term is placed here, and the following terms are handled one by one on later
					// passes.
					if (bracket_width > paragraph_width) {
						if (sentence_width + terms [i].Width > paragraph_width) {
							lines.Add (sentence);
							sentence = new List<PdfTerm> ();
							sentence.Add (terms [i]);
							sentence_width = terms [i].Width;
						} else {
							sentence.Add (terms [i]);
							sentence_width += terms [i].Width;
						}
					} else {
						if (sentence_width + bracket_width > paragraph_width) {
							lines.Add (sentence);
							sentence = new List<PdfTerm> ();
							foreach (PdfTerm t in temp) {
								sentence.Add (t);
							}
							sentence_width = bracket_width;
						} else {
							foreach (PdfTerm t in temp) {
								sentence.Add (t);
							}
							sentence_width += bracket_width;
						}
					}
					
					// Skips the terms already placed as part of the group. The for loop's own
					// increment covers the opening term.
					i += (temp.Count - 1);
				} else {
					if (sentence_width + terms [i].Width > paragraph_width) {
						lines.Add (sentence);
						sentence = new List<PdfTerm> ();
						sentence.Add (terms [i]);
						sentence_width = terms [i].Width;
					} else {
						sentence.Add (terms [i]);
						sentence_width += terms [i].Width;
					}
				}
				break;
				
			case PdfTermtypes.ClosingBracket:
				// A closing bracket term can carry leading spaces from the lexer. When it is too
				// wide, those are trimmed off and the term is measured again before trying to
				// place it.
				if (terms [i].Width > paragraph_width) {
					terms [i].Content = terms [i].Content.Trim ();
					terms [i].Width = MeasureString (terms [i].Content);
				}

				if (sentence_width + terms [i].Width > paragraph_width) {
					lines.Add (sentence);
					sentence = new List<PdfTerm> ();
					
					sentence.Add (terms [i]);
					sentence_width = terms [i].Width;
				} else {
					sentence.Add (terms [i]);
					sentence_width += terms [i].Width;
				}
				break;
			}
		}
		
		if (sentence.Count > 0)
			lines.Add (sentence);
		
		return lines;
	}

	/// <summary>
	/// Drops whitespace and tabs at the end of each line by scanning from the right until the first
	/// real term. Whitespace between terms is kept. A line made only of whitespace becomes empty
	/// but still counts as a line.
	/// </summary>
	List<List<PdfTerm>> TrimLinesRight (List<List<PdfTerm>> lines)
	{
		List<List<PdfTerm>> new_lines = new List<List<PdfTerm>> ();
		
		foreach (List<PdfTerm> one_line in lines) {
			List<PdfTerm> new_line = new List<PdfTerm> ();
			bool data_in_line = false;
			for (int i = one_line.Count - 1; i >= 0; i--) {
				switch (one_line [i].TermType) {
				
				case PdfTermtypes.WhiteSpace:
				case PdfTermtypes.Tabulator:
					if (data_in_line)
						new_line.Insert (0, one_line [i]);
					break;
				
				case PdfTermtypes.OpeningBracket:
					// An opening-bracket term that ends the line keeps its internal spaces, so its
					// trailing ones are trimmed here.
					if (!data_in_line)
						one_line [i].Content = one_line [i].Content.TrimEnd ();
					
					data_in_line = true;
					new_line.Insert (0, one_line [i]);
					break;
				
				default:
					data_in_line = true;
					new_line.Insert (0, one_line [i]);
					break;
				}
			}
			
			new_lines.Add (new_line);
		}
		
		return new_lines;
	}

	/// <summary>
	/// Draws each line at its own baseline. The first baseline is one FontSize below YPosition, and
	/// each following line is FontSize + LineDistance lower. For example, with size 12 and distance
	/// 2, the baselines are at 12, 26 and 40 from the top.
	/// </summary>
	void DrawParagraph (List<List<PdfTerm>> lines, double paragraph_width, PdfTextAlignments alignment)
	{
		switch (alignment) {
		
		case PdfTextAlignments.Left:
		case PdfTextAlignments.Right:
		case PdfTextAlignments.Center:
			
			double offset_y = YPosition;
			foreach (List<PdfTerm> sentence in lines) {
				string line = string.Empty;
				foreach (PdfTerm term in sentence) {
					line += term.Content;
				}
				double line_width = MeasureString (line);
				
				double aligned_offset_x = 0;
				switch (alignment) {
				case PdfTextAlignments.Left:
					aligned_offset_x = 0;
					break;
				
				case PdfTextAlignments.Right:
					// Right and center offsets use the width of the joined line text. Term widths
					// are not summed, so kerning across terms is measured the same way the line is
					// drawn.
					aligned_offset_x = paragraph_width - line_width;
					break;
				
				case PdfTextAlignments.Center:
					aligned_offset_x = (paragraph_width - line_width) / 2;
					break;
				}
				
				TextLine textline = new TextLine (CurrentFont, line);
				textline.SetColor (FontColor);
				textline.SetPosition (LeftMargin + XPosition + aligned_offset_x, offset_y + UpperMargin + FontSize);
				
				if (!SimulateDrawing)
					textline.DrawOn (CurrentPage);
				
				offset_y += FontSize + LineDistance;
			}
			break;
			
		// Block alignment is not drawn; it throws once the bounds checks have passed.
		case PdfTextAlignments.Block:
			throw new NotImplementedException ("AddParagraph - Alignment block is still not implemented");
		}
	}
	#endregion
	
	#region paragraph functions
	/// <summary>
	/// Measures the vertical and horizontal space the given paragraph occupies on drawing.
	/// Calls <see cref="MeasureParagraph(string, double)"/>
	/// </summary>
	/// <returns>The rectangle the paragraph occupies.</returns>
	/// <param name="text">The text of the paragraph.</param>
	public PdfRect MeasureParagraph (string text)
	{
		double paragraph_width = InnerPageWidth - XPosition;
		return MeasureParagraph (text, paragraph_width);
	}

	/// <summary>
	/// Measures the vertical and horizontal space the given paragraph occupies on drawing.
	/// </summary>
	/// <returns>The rectangle the paragraph occupies.</returns>
	/// <param name="text">The text of the paragraph.</param>
	/// <param name="paragraph_width">The width the paragraph will occupie the page.</param>
	public PdfRect MeasureParagraph (string text, double paragraph_width)
	{
		List<PdfTerm> terms = Lexer (text);
		List<List<PdfTerm>> lines = GenerateLines (terms, paragraph_width);
		
		lines = TrimLinesRight (lines);
		
		// An empty text still takes one line of height, the same as AddParagraph reserves.
		int number_of_lines = lines.Count == 0 ? 1 : lines.Count;
		double paragraph_height = number_of_lines * FontSize;
		// Gives n × FontSize plus the n - 1 gaps between lines. For example, 3 lines at size 10
		// with distance 2 is 30 + 4 = 34.
		paragraph_height += (number_of_lines - 1) * LineDistance;
		
		return new PdfRect (XPosition, YPosition, paragraph_width, paragraph_height);
	}

	#region header functions
	/// <summary>
	/// Calls <see cref="AddParagraph(string, double, PdfTextAlignments, bool)"/>
	/// for header. Remaining width gets calculated.
	/// </summary>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	public void AddHeader (string text)
	{
		AddHeader (text, PdfTextAlignments.Left);
	}
	
	/// <summary>
	/// Calls <see cref="AddParagraph(string, double, PdfTextAlignments, bool)"/>
	/// for header. Remaining width gets calculated.
	/// </summary>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	/// <param name="text">The text of the paragraph.</param>
	/// <param name="alignment">The alignment of the paragraph.</param>
	public void AddHeader (string text, PdfTextAlignments alignment)
	{
		AddParagraph (text, InnerPageWidth - XPosition, alignment, true);
	}
	
	/// <summary>
	/// Calls <see cref="AddParagraph(string, double, PdfTextAlignments, bool)"/>
	/// for header.
	/// </summary>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	/// <param name="text">The text of the paragraph.</param>
	/// <param name="paragraph_width">The width of the paragraph.</param>
	/// <param name="alignment">The alignment of the paragraph.</param>
	public void AddHeader (string text, double paragraph_width, PdfTextAlignments alignment)
	{
		AddParagraph (text, paragraph_width, alignment, true);
	}
	#endregion

	#region footer functions
	/// <summary>
	/// Calls <see cref="AddParagraph(string, double, PdfTextAlignments, bool)"/>
	/// for footer. Remaining width gets calculated and left to right alignment is chosen.
	/// </summary>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	public void AddFooter (string text)
	{
		AddFooter (text, PdfTextAlignments.Left);
	}

	/// <summary>
	/// Calls <see cref="AddParagraph(string, double, PdfTextAlignments, bool)"/>
	/// for footer. Remaining width gets calculated.
	/// </summary>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	/// <param name="text">The text of the paragraph.</param>
	/// <param name="alignment">The alignment of the paragraph.</param>
	public void AddFooter (string text, PdfTextAlignments alignment)
	{
		AddParagraph (text, InnerPageWidth - XPosition, alignment, true);
	}
	
	/// <summary>
	/// Calls <see cref="AddParagraph(string, double, PdfTextAlignments, bool)"/>
	/// for footer.
	/// </summary>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	/// <param name="text">The text of the paragraph.</param>
	/// <param name="paragraph_width">The width of the paragraph.</param>
	/// <param name="alignment">The alignment of the paragraph.</param>
	public void AddFooter (string text, double paragraph_width, PdfTextAlignments alignment)
	{
		AddParagraph (text, paragraph_width, alignment, true);
	}
	#endregion

	#region PargraphAligments
	/// <summary>
	/// Calls <see cref="AddParagraph(string, double, PdfTextAlignments, bool)"/> with remaining paragraph width.
	/// LEFT to left alignment is default.
	/// </summary>
	/// <returns><c>true</c> if text fits into boundaries.</returns>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	/// <param name="text">The text of the paragraph.</param>
	public bool AddParagraph (string text)
	{
		return AddParagraph (text, InnerPageWidth - XPosition, PdfTextAlignments.Left, false);
	}

	/// <summary>
	/// Calls <see cref="AddParagraph(string, double, PdfTextAlignments, bool)"/> with remaining paragraph width.
	/// </summary>
	/// <returns><c>true</c> if text fits into boundaries.</returns>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	/// <param name="text">The text of the paragraph.</param>
	/// <param name="paragraph_width">The width of the paragraph.</param>
	public bool AddParagraph (string text, double paragraph_width)
	{
		return AddParagraph (text, paragraph_width, PdfTextAlignments.Left, false);
	}
	
	/// <summary>
	/// Calls <see cref="AddParagraph(string, double, PdfTextAlignments, bool)"/> with remaining paragraph height.
	/// </summary>
	/// <returns><c>true</c> if text fits into boundaries.</returns>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	/// <param name="text">The text of the paragraph.</param>
	/// <param name="alignment">The alignment of the paragraph</param>
	public bool AddParagraph (string text, PdfTextAlignments alignment)
	{
		return AddParagraph (text, InnerPageWidth - XPosition, alignment, false);
	}

	/// <summary>
	/// Calls <see cref="AddParagraph(string, double, PdfTextAlignments, bool)"/>.
	/// </summary>
	/// <returns><c>true</c> if text fits into boundaries.</returns>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	/// <param name="text">The text of the paragraph.</param>
	/// <param name="paragraph_width">The width of the paragraph.</param>
	/// <param name="alignment">The alignment of the paragraph.</param>
	public bool AddParagraph (string text, double paragraph_width, PdfTextAlignments alignment)
	{
		return AddParagraph (text, paragraph_width, alignment, false);
	}
	
	/// <summary>
	/// Draws paragraph of the given text. Draws from the current position 'YPosition' and the canvas 'CurrentPage'
	/// according to the parameters.
	/// 
	/// The function can be used during the generation of complex stream outputs. In this case, the
	/// flag 'SimulateDrawing' has to be set to true, and will prevent the function from drawing the
	/// paragraph.
	/// 
	/// Finally, if you pass a wronge paragraph_width, the program may crash or throw any
	/// exception.
	/// </summary>
	/// <returns><c>true</c> if text fits into boundaries.</returns>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	/// <param name="text">The text of the paragraph.</param>
	/// <param name="alignment">The alignment of the paragraph.</param>
	/// <param name="paragraph_width">The width of the paragraph.</param>
	/// <param name="ignore_coordinates">This is used inside the API. It is not possible to draw text outside boundaries. Therefore defined boundaries.</param>
	bool AddParagraph (
			string text,
			double paragraph_width,
			PdfTextAlignments alignment,
			bool ignore_coordinates)
	{
		// A width narrower than one "W" is refused before layout. This keeps per-character
		// splitting from producing many near-empty lines.
		if (paragraph_width < MeasureString ("W")) {
			return false;
		}
		
		List<PdfTerm> terms = Lexer (text);
		List<List<PdfTerm>> lines = GenerateLines (terms, paragraph_width);
		
		lines = TrimLinesRight (lines);
		
		int number_of_lines = lines.Count == 0 ? 1 : lines.Count;
		double paragraph_height = number_of_lines * FontSize;
		paragraph_height += (number_of_lines - 1) * LineDistance;
		
		// The bounding box is set before the bounds checks, so it is updated even when the
		// paragraph is then refused.
		ParagraphBoundingBox = new PdfRect (XPosition, YPosition, paragraph_width, paragraph_height);
		
		if (!ignore_coordinates) {
			if (!CheckCoordinates (XPosition, YPosition))
				return false;
			
			if (!CheckCoordinates (XPosition + paragraph_width, YPosition + paragraph_height))
				return false;
		}
		
		// Does not move YPosition. Callers advance it themselves, for example by
		// ParagraphBoundingBox.Height.
		DrawParagraph (lines, paragraph_width, alignment);
		
		return true;
	}
	#endregion
	#endregion

	#region string functions
	/// <summary>
	/// Measures the length of a string according with the font type, size, and style currently
	/// being used by the layout.
	/// </summary>
	/// <param name="text">The text you want to measure.</param>
	/// <returns>The width of the string.</returns>
	public double MeasureString (string text)
	{
		return CurrentFont.StringWidth (text);
	}
	
	/// <summary>
	/// Crops the text and takes out the chars at the end and puts "..."
	/// at the end of the given string.
	/// </summary>
	/// <param name="text">The text to crop.</param>
	/// <param name="width">The maximum width.</param>
	/// <returns>Cutted string with last chars replaced by "..."</returns>
	string CutText (string text, double width)
	{
		// A negative width means no limit. Text that already fits is returned unchanged.
		if (width < 0 || MeasureString (text) <= width)
			return text;
		
		string temp_text = text;
		while (true) {
			// Drops one character at a time and tests the text with "..." appended. If even a
			// single character plus "..." is too wide, the result is empty.
			temp_text = temp_text.Substring (0, temp_text.Length - 1);
			text = temp_text + "...";
			if (MeasureString (text) <= width)
				break;
			
			if (temp_text.Length <= 1) {
				text = string.Empty;
				break;
			}
		}
		
		return text;
	}

	/// <summary>
	/// Draws a single line of text onto the canvas at the current drawing
	/// position YPosition. The string is being cut if it gets to long.
	/// </summary>
	/// <returns><c>true</c> if text fitted into boundaries.</returns>
	/// <remarks>Page is passed by <c>SimulateDrawing</c>-boolean.</remarks>
	/// <param name="text">The text you want to be drawn as a single line.</param>
	/// <param name="text_width">The maximal width of the text.</param>
	/// <param name="alignment">The alignment of the text. Note that Block-alignment is not implemented.</param>
	/// <param name="angle">The angle the text has to be drawn. 90 and -90 is promising.</param>
	public bool AddTextLine (string text, double text_width, PdfTextAlignments alignment, int angle)
	{
		text = CutText (text, text_width);
		
		// MeasureString -> depending on alignment we have to draw the text closer to the right end
		double text_length = MeasureString (text);
		double space_to_feed = 0;
		
		switch (alignment) {
		case PdfTextAlignments.Left:
			space_to_feed = 0;
			break;
		
		case PdfTextAlignments.Right:
			space_to_feed = text_width - text_length;
			break;
		
		case PdfTextAlignments.Center:
			space_to_feed = (text_width - text_length) / 2;
			break;
		
		case PdfTextAlignments.Block:
			space_to_feed = 0;
			break;
		}
		
		// because we draw our string rotated, we have to adjust the feed we do
		// first of all the rotation has to be inverted of the given one
		int invert_angle = -angle;
		// now we adjust the x position according to rotation
		double x_feed = Math.Cos ((invert_angle / 180.0) * Math.PI) * space_to_feed;
		double y_feed = Math.Sin ((invert_angle / 180.0) * Math.PI) * space_to_feed;
		// and the same for y
		double x_feed_y = Math.Sin ((invert_angle / 180.0) * Math.PI) * FontSize;
		double y_feed_y = Math.Cos ((invert_angle / 180.0) * Math.PI) * FontSize;
		
		// just for evaluation, which edges the text the most
		double x_right = Math.Cos ((angle / 180.0) * Math.PI) * text_width + XPosition;
		double y_right = Math.Sin ((-angle / 180.0) * Math.PI) * text_width + YPosition;
		
		double x_left_under = x_right - x_feed_y;
		double y_left_under = y_right - y_feed_y;
		
		double x_left_up = XPosition - x_feed_y;
		double y_left_up = YPosition - y_feed_y;
		
		// calculation done :)
		
		if (!CheckCoordinates (XPosition, YPosition))
			return false;
		
		if (!CheckCoordinates (x_right, y_right))
			return false;
		
		if (!CheckCoordinates (x_left_under, y_left_under))
			return false;
		
		if (!CheckCoordinates (x_left_up, y_left_up))
			return false;
		
		// At angle 0 this reduces to X = XPosition + LeftMargin + the alignment shift, and Y =
		// YPosition + UpperMargin − FontSize.
		double final_x = (XPosition) + LeftMargin + x_feed - x_feed_y;
		double final_y = (YPosition) + UpperMargin + y_feed - y_feed_y;
		
		TextLine textline = new TextLine (CurrentFont, text);
		textline.SetColor (FontColor);
		
		// these are tricky, because they have to be opposite of the rotation, I played a little around :D
		textline.SetPosition (final_x, final_y);
		
		// Rotation is applied around the position set just above, which is why the offsets were
		// rotated first.
		textline.SetTextDirection (angle);
		
		if (!SimulateDrawing)
			textline.DrawOn (CurrentPage);
		
		return true;
	}
	#endregion // string functions
}
}
