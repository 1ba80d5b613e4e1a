/*
 * Base for the country-specific label printers: the static Print picks a subclass from the
 * report's generic-label flag, analysis type and country, then PrintLabel hands that subclass's
 * CreateLabelGraphics to a Linux or Windows printing backend as a drawing callback. Inside that
 * callback a subclass is expected to set Compiler, call CalcSheetPosition and then
 * CreateMainCanvas, and only then draw, because the drawing helpers add to MainCanvas and measure
 * through Compiler. All layout uses a fixed 480 by 240 label coordinate space, which the
 * MainCanvas transforms fit into the printable area. Static helpers also list printers and paper
 * sizes and open the system printer dialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

using Obrinex.Common;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.Internationalization;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.GtkExtensions.Compiler;
using Obrinex.GtkExtensions.Printing;
using Obrinex.ApoIdentCore.Reporting.ReportData;

using Catalog = Obrinex.Unix.Catalog;

//
// X axis goes to the right
// Y axis goes to the bottom
//
namespace Obrinex.ApoIdentCore.Reporting.LabelPrint
{
  #region LabelPrinter

  [System.Runtime.Versioning.SupportedOSPlatform("windows")]
  public abstract class LabelPrinter
  {
    #region Const definitions

    /// <summary>
    /// Display name of the single fallback paper size that GetPaperSizes adds when the printer
    /// reports none.
    /// </summary>
    public static readonly string USER_DEFINED_SIZE_NAME = Catalog.GetString("User defined");

    public const double USER_DEFINED_DEFAULT_WIDTH  = 50d;
    public const double USER_DEFINED_DEFAULT_HEIGHT = 30d;

    #endregion

    #region Private variables

    /// <summary>
    /// Lazily created drawing objects; each is built on first property access and then reused for
    /// the rest of this instance's life.
    /// </summary>
    private GraphicsGroup visual_root_element = null;

    private GraphicsFont             bold_font  = null;
    private GraphicsFont             normal_font  = null;
    private GraphicsFont             small_font = null;
    private GraphicsSolidColorBrush  color = null;

    #endregion

    #region C'tors

    protected LabelPrinter(LabelPrinterSettings settings)
    {
      Settings = settings;
    }

    #endregion

    #region Public methods
    public static void Print(LabelPrinterSettings settings, ReportInfo info)
    {
      LabelPrinter label_printer;

      // The message is formatted before the branch, so it is built even when a printer class is
      // found.
      var exception_text = string.Format(Catalog.GetString("Label print is not supported for country {0}."), I18n.GetReportCountryName(info.ReportCountry));

      // A generic-label report skips both country switches, so it never raises
      // NotSupportedException.
      if (info.HasGenericLabelPrint)
      {
        label_printer = new GenericLablePrinter(settings);
      }
      else 
      {
        // Only Quantification takes this switch; every other analysis type goes to the second one.
        if (info.AnalysisType == AnalysisModule.AnalysisType.Quantification)
        {
          switch (info.ReportCountry)
          {
            case ReportCountryType.Germany:     label_printer = new LabelPrinterGermanyQM(settings);     break;
            case ReportCountryType.Austria:     label_printer = new LabelPrinterAustriaQM(settings);     break;
            case ReportCountryType.Switzerland: label_printer = new LabelPrinterSwitzerlandQM(settings); break;
            case ReportCountryType.Usa:
            // For quantification Brazil falls through to the USA class, while the second switch
            // gives Brazil its own class.
            case ReportCountryType.Brazil:      label_printer = new LabelPrinterUsaQM(settings);         break;
            default: throw new NotSupportedException(exception_text);
          }
        }
        else
        {
          switch (info.ReportCountry)
          {
            case ReportCountryType.Germany:     label_printer = new LabelPrinterGermanyIM(settings);  break;
            case ReportCountryType.Austria:     label_printer = new LabelPrinterAustriaIM(settings);  break;
            case ReportCountryType.Switzerland: label_printer = new LabelPrinterSwitzerlandIM(settings);  break;
            case ReportCountryType.Usa:         label_printer = new LabelPrinterUsaIM(settings);  break;
            case ReportCountryType.Brazil:      label_printer = new LabelPrinterBrazilIM(settings);    break;
            default: throw new NotSupportedException(exception_text);
          }
        }
      }

      // A new printer object is created per call because it carries per-label layout state;
      // PrintLabel throws if the settings have no printer.
      label_printer.PrintLabel(new LabelInfo(info));
    }

    /// <summary>
    /// The sender passed to handlers is a string array holding the printer name and paper name
    /// given to StartLabelPrinterSettingsDialog, not the Process.
    /// </summary>
    public static event EventHandler PrinterProcessExited = null;
    
    /// <summary>
    /// On any Windows platform ID this opens the printer's Windows settings through printui.dll;
    /// elsewhere it starts system-config-printer with no arguments. It returns right after Start
    /// without waiting for the process.
    /// </summary>
    public static void StartLabelPrinterSettingsDialog(string printer_name, string paper_name)
    {
      System.Diagnostics.Process process = new System.Diagnostics.Process();

      if ((System.Environment.OSVersion.Platform == PlatformID.Win32NT) || (System.Environment.OSVersion.Platform == PlatformID.Win32S) || (System.Environment.OSVersion.Platform == PlatformID.Win32Windows) || (System.Environment.OSVersion.Platform == PlatformID.WinCE))
      {
        process.StartInfo.FileName = "rundll32.exe";
        // Quotes are removed from the name so it cannot close the quoted /n argument early; a null
        // name gives an empty quoted name.
        process.StartInfo.Arguments = " printui.dll,PrintUIEntry /e /n\"" + printer_name?.Replace("\"", string.Empty) + "\"";
      }
      else
      {
        process.StartInfo.FileName = "system-config-printer";
      }

      var parameters = new string[] { printer_name, paper_name };

      process.StartInfo.CreateNoWindow = false;
      process.StartInfo.UseShellExecute = false;
      process.StartInfo.RedirectStandardOutput = false;
      // EnableRaisingEvents must be true before Start, otherwise Process.Exited is not raised and
      // PrinterProcessExited never fires.
      process.EnableRaisingEvents = true;
      process.Exited += (_, _) => PrinterProcessExited?.Invoke(parameters, EventArgs.Empty);

      Console.WriteLine(process.StartInfo.FileName + process.StartInfo.Arguments);
      process.Start();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Builds a new list on every read. Any enumeration failure gives an empty list instead of a
    /// partial one, and "None" is inserted after sorting so it is always first and the list is
    /// never empty; printers B and A give None, A, B.
    /// </summary>
    public static List<string> PrinterNames
    {
      get 
      {
        var names = new List<string>();
        try
        {
          if (EnvironmentInfo.OS == Misc.OperatingSystem.Linux)
          {
            // Returning false from the callback lets GTK continue to the next printer, and passing
            // true makes the call wait until enumeration ends, so names is complete before
            // sorting.
            Gtk.Printer.EnumeratePrinters(printer => { names.Add(printer.Name); return false; }, true);
          }
          else
          {
            names.AddRange(PrinterSettings.InstalledPrinters);
          }
        }
        catch (Exception)
        {
          names = new List<string>();
        }

        names.Sort();
        names.Insert(0, Catalog.GetString("None"));

        return names;
      }
    }

    
    /// <summary>
    /// Keys are paper names. A duplicate name makes Dictionary.Add throw; the catch logs it and
    /// keeps the sizes added so far. If nothing was collected, whether through an error or an empty
    /// list, one user-defined size is added, so the result is never empty.
    /// </summary>
    public static Dictionary<string, PaperSize> GetPaperSizes(string printer_name)
    {
      Dictionary<string, PaperSize> paper_sizes = new Dictionary<string, PaperSize>();

      try
      {
        using var printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = printer_name;
        foreach (PaperSize paper_size in printDocument.PrinterSettings.PaperSizes)
        {
          paper_sizes.Add(paper_size.PaperName, paper_size);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);
      }

      if (paper_sizes.Count == 0)
      {
        // PaperSize works in hundredths of an inch, so 196 by 118 is about 49.8 by 30 mm.
        var user_defined = new PaperSize() { PaperName = USER_DEFINED_SIZE_NAME, Width = 196, Height = 118 };
        paper_sizes.Add(user_defined.PaperName, user_defined);
      }
 
      // The dictionary is rebuilt by inserting keys alphabetically so callers enumerating it see
      // sorted names.
      var sortedKeys = paper_sizes.Keys.ToList();
      sortedKeys.Sort();
      return sortedKeys.ToDictionary(paper_size => paper_size, paper_size => paper_sizes[paper_size]);
    }

    protected GraphicsGroup VisualRootElement
    {
      get 
      {
        visual_root_element ??= new GraphicsGroup();
        return visual_root_element;
      }
    }

    /// <summary>
    /// The font takes FontSize only when first created, so a subclass must set FontSize before the
    /// first use of this font; later changes do not reach the cached font.
    /// </summary>
    protected GraphicsFont BoldFont
    {
      get 
      {
        bold_font ??= new GraphicsFont() { FontName = "Helvetica",  FontSize = FontSize, FontWeight = GraphicsFontWeights.Bold};
        return bold_font;
      }
    }


    protected GraphicsFont NormalFont
    {
      get 
      {
        normal_font ??= new GraphicsFont() { FontName = "Helvetica", FontSize = FontSize, FontWeight = GraphicsFontWeights.Normal };
        return normal_font;
      }
    }

    /// <summary>
    /// Same caching as NormalFont, but it takes SmallFontSize at first access.
    /// </summary>
    protected GraphicsFont SmallFont
    {
      get
      {
        small_font ??= new GraphicsFont() { FontName = "Helvetica", FontSize = SmallFontSize, FontWeight = GraphicsFontWeights.Normal };
        return small_font;
      }
    }


    protected GraphicsSolidColorBrush Color
    {
      get 
      {
        color ??= new GraphicsSolidColorBrush(GraphicsColors.Black);
        return color;
      }
    }

    /// <summary>
    /// Parent of all label content; it stays null until CreateMainCanvas sets it, so DrawText and
    /// DrawHorizentalLine need that call first.
    /// </summary>
    protected GraphicsGroup MainCanvas
    {
      get;
      set;
    }

    protected GenericGraphicCompiler Compiler
    {
      get;
      set;
    }

    /// <summary>
    /// Size of the label coordinate space used by all subclass layout; CalcSheetPosition fixes it
    /// at 480 by 240.
    /// </summary>
    public double LabelWidth
    {
      get;
      protected set;
    }
    
    protected double LabelHeight
    {
      get;
      set;
    }

    /// <summary>
    /// Printer indent converted to compiler pixels by CalcSheetPosition and applied as the last
    /// MainCanvas transform.
    /// </summary>
    protected double OffsetX
    {
      get;
      set;
    }
    
    protected double OffsetY
    {
      get;
      set;
    }

    protected double ScaleFactor
    {
      get;
      set;
    }

    protected double Rotation
    {
      get;
      set;
    }

    protected double TranslationX
    {
      get;
      set;
    }

    protected double TranslationY
    {
      get;
      set;
    }

    protected double DrawOffsetX
    {
      get;
      set;
    }

    protected double DrawOffsetY
    {
      get;
      set;
    }

    protected double DrawWidth
    {
      get;
      set;
    }

    protected double DrawHeight
    {
      get;
      set;
    }

    public double FontSize
    {
      get;
      protected set;
    }

    public double SmallFontSize
    {
      get;
      protected set;
    }

    public double LineWidth
    {
      get;
      protected set;
    }

    public LabelInfo LabelInfo
    {
      get;
      protected set;
    }

    protected LabelPrinterSettings Settings
    {
      get;
      set;
    }

    /// <summary>
    /// When true, CreateMainCanvas, DrawBugFixPoint and DrawBackground add visible guide shapes.
    /// </summary>
    private bool Debug
    {
      get;
      set;
    }

    #endregion

    #region Protected methods

    protected abstract GraphicsObject CreateLabelGraphics(GraphicsRectangle area, GenericGraphicCompiler compiler);

    /// <summary>
    /// Stores the label data for the drawing callback, then sends the paper size, in millimetres,
    /// to the platform backend, which calls CreateLabelGraphics to get the content.
    /// </summary>
    private void PrintLabel(LabelInfo label_info)
    {
      if (!Settings.HasPrinter)
      {
        throw new Exception(Catalog.GetString("Printer settings are invalid."));
      }

      LabelInfo = label_info;

      var output_rect = new GraphicsSize() { Width = Settings.PaperWidthMM, Height = Settings.PaperHeightMM };
      var offset_rect = new GraphicsPoint() { X = Settings.X_IndentMM, Y = Settings.Y_IndentMM };

      // The orientation's integer value times 90 gives the degrees passed to the Linux backend;
      // the Windows backend is given only printer, print name, paper size and callback.
      var degree = 90 * (int) Settings.Orientation;

      Printing printing = null;

      if (EnvironmentInfo.OS == Misc.OperatingSystem.Linux)
      {
        printing = new LinuxPrinting(Settings.PrinterName, LabelInfo.PrintName, output_rect, offset_rect, degree, CreateLabelGraphics);
      }
      else
      {
        printing = new WindowsPrinting(Settings.PrinterName, LabelInfo.PrintName, output_rect, CreateLabelGraphics);
      }

      printing.PrintData();
    }

    /// <summary>
    /// Must run after Compiler is set, because the indent conversion reads Compiler.ReferenceDpi.
    /// </summary>
    protected void CalcSheetPosition(GraphicsRectangle area)
    {
      LabelWidth = 480;
      LabelHeight = 240;

      // Millimetres to inches (divide by 25.4) to pixels at ReferenceDpi; 5 mm at 96 dpi gives
      // about 18.9.
      OffsetX = (Settings.X_IndentMM / 25.4) * Compiler.ReferenceDpi;
      OffsetY = (Settings.Y_IndentMM / 25.4) * Compiler.ReferenceDpi;

      ScaleFactor = Settings.Scale;

      Rotation = 0;

      TranslationX = 0;
      TranslationY = 0;

      // Leaves a 2.5% margin on each side, so the drawing area is 95% of the printable area.
      DrawOffsetX = 0.025 * area.Width;
      DrawOffsetY = 0.025 * area.Height;

      DrawWidth = 0.95 * area.Width;
      DrawHeight = 0.95 * area.Height;

      double scale_down_factor = 0.92; // so printer hardware can grip label
      double min_offset = 0.01;

      // The label is fitted into the drawing area, shrunk by 0.92 and multiplied by
      // Settings.Scale. For a 400 by 240 area: DrawWidth 380, DrawHeight 228; at 0 degrees
      // min(380/480, 228/240) = min(0.792, 0.95) = 0.792, times 0.92 = 0.728. At 90 and 270 the
      // label's sides swap in the ratios. An orientation outside these four cases keeps Rotation
      // 0, no translation and the unfitted Settings.Scale.
      switch (Settings.Orientation)
      {
        case PrinterOrientation.Degree_0:           
          Rotation = 0;
          ScaleFactor *= Math.Min(DrawWidth / LabelWidth, DrawHeight / LabelHeight) * scale_down_factor;
          TranslationX = 0;
          TranslationY = min_offset * DrawHeight;
        break;

        case PrinterOrientation.Degree_90:          
          Rotation = 90;
          ScaleFactor *= Math.Min(DrawWidth / LabelHeight, DrawHeight / LabelWidth) * scale_down_factor;
          TranslationX = 0;
          // Rotated cases shift by minus 99% of the drawing extent on the flipped axes, leaving
          // min_offset, 1%, as clearance.
          TranslationY = (-1 + min_offset) * DrawWidth;
          break;

        case PrinterOrientation.Degree_180:    
          Rotation = 180;
          ScaleFactor *= Math.Min(DrawWidth / LabelWidth, DrawHeight / LabelHeight) * scale_down_factor;
          TranslationX = (-1 + min_offset) * DrawWidth;
          TranslationY = (-1 + min_offset) * DrawHeight;
          break;

        case PrinterOrientation.Degree_270:   
          Rotation = 270;
          ScaleFactor *= Math.Min(DrawWidth / LabelHeight, DrawHeight / LabelWidth) * scale_down_factor;
          TranslationX = (-1 + min_offset) * DrawHeight;
          TranslationY = 0;
          break;
      }
    }

    /// <summary>
    /// Transforms are added as: margin offset, rotation, rotation shift, scale, indent; values come
    /// from CalcSheetPosition, which must run first.
    /// </summary>
    protected void CreateMainCanvas(GraphicsRectangle area)
    {
      DrawBugFixPoint(area);

      MainCanvas = new GraphicsGroup();
      MainCanvas.TransformGroup.Add(new GraphicsTranslate(DrawOffsetX, DrawOffsetY));
      MainCanvas.TransformGroup.Add(new GraphicsRotate(Rotation));
      MainCanvas.TransformGroup.Add(new GraphicsTranslate(TranslationX, TranslationY));
      MainCanvas.TransformGroup.Add(new GraphicsScale(ScaleFactor, ScaleFactor));
      // The indent is divided by ScaleFactor to undo the preceding scale, so the printed indent
      // stays OffsetX pixels at any scale; a ScaleFactor of 0 makes it infinite.
      MainCanvas.TransformGroup.Add(new GraphicsTranslate(OffsetX / ScaleFactor, OffsetY / ScaleFactor));

      VisualRootElement.Children.Add(MainCanvas);

      if (Debug)
      {
        var rect = new GraphicsShapeRectangle(0, 0, LabelWidth, LabelHeight)
        { 
          Brush = new GraphicsSolidColorBrush(new GraphicsColor(0, 1, 0, 0.2)),
          Pen = new GraphicsPen(new GraphicsColor(0, 0, 0, 0.3)) { LineWidth = 3 }
        };

        MainCanvas.Children.Add(rect);
      }
    }

    /// <summary>
    /// Adds a black dot of radius 0.5 (10 when Debug is true) at the bottom centre of the area
    /// straight to the root, outside the MainCanvas transforms.
    /// </summary>
    protected void DrawBugFixPoint(GraphicsRectangle area)
    {
      var point = new GraphicsShapeCircle() { Radius = Debug ? 10 : 0.5, X = area.Width / 2, Y = area.Height };
      point.Brush = new GraphicsSolidColorBrush(GraphicsColors.Black);

      VisualRootElement.Children.Add(point);
    }

    /// <summary>
    /// Only when Debug is true: fills and crosses the drawing area on the root, in untransformed
    /// coordinates.
    /// </summary>
    protected void DrawBackground()
    {
      if (Debug)
      {
        var background = new GraphicsShapeRectangle(DrawOffsetX, DrawOffsetY, DrawWidth, DrawHeight);
        background.Brush = new GraphicsSolidColorBrush(new GraphicsColor(0, 0, 1, 0.2));
        background.Pen = new GraphicsPen(new GraphicsColor(0, 0, 1));
        VisualRootElement.Children.Add(background);

        var line1 = new GraphicsShapeLine(DrawOffsetX, DrawOffsetY, DrawWidth + DrawOffsetX, DrawHeight + DrawOffsetY);
        line1.Pen = new GraphicsPen(GraphicsColors.Red, 2);
        VisualRootElement.Children.Add(line1);

        var line2 = new GraphicsShapeLine(DrawOffsetX, DrawOffsetY + DrawHeight, DrawWidth + DrawOffsetX, DrawOffsetY);
        line2.Pen = new GraphicsPen(GraphicsColors.Red, 1);
        VisualRootElement.Children.Add(line2);
      }
    }

    /// <summary>
    /// The default width of int.MaxValue sets no practical wrap limit; every text uses the shared
    /// black brush and lands on MainCanvas in label coordinates.
    /// </summary>
    public void DrawText(string text, double x_pos, double y_pos, GraphicsFont font, double width = int.MaxValue)
    {
        var graphicsText = new GraphicsText
        {
          Brush = Color,
          Font = font,
          Position = new GraphicsPoint(x_pos, y_pos),
          Text = text,
          MaxWidth = width
        };

        MainCanvas.Children.Add(graphicsText);
    }


    /// <summary>
    /// Returns the widest measured width, or 0 for an empty list; one GraphicsText is reused for
    /// every value.
    /// </summary>
    protected double MeasureText(List<string> values, GraphicsFont font)
    {
      var graphicsText = new GraphicsText { Font = font };

      double width = 0;      
      for (int i = 0; i < values.Count; ++i)
      {
        graphicsText.Text = values[i];
        double values_width = Compiler.MeasureText(graphicsText).Width;

        if(values_width > width)
        {
          width = values_width;
        }
      }

      return width;
    }


    /// <summary>
    /// Draws from x_pos to x_pos + width at y_pos in label coordinates, with a black pen of
    /// line_width.
    /// </summary>
    public void DrawHorizentalLine(double x_pos, double y_pos, double width, double line_width)
    {
      var line = new GraphicsShapeLine(x_pos, y_pos, x_pos + width, y_pos);
      line.Pen = new GraphicsPen(GraphicsColors.Black, line_width);
      MainCanvas.Children.Add(line);
    }
  

  #endregion

  }

  #endregion
}
