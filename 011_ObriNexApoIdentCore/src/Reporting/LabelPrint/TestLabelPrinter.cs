/*
 * Prints a fixed test label made of a 480 by 240 bordered frame, the job name in each corner, and
 * the job name in large type in the centre. Print creates an instance and calls PrintLabel, which
 * checks the settings, picks LinuxPrinting or WindowsPrinting, and passes CreateLabelGraphics as
 * the delegate that builds the graphics. Inside CreateLabelGraphics the order matters. The
 * compiler must be stored before CalcSheetPosition, which reads its reference dpi.
 * CalcSheetPosition must then run before CreateMainCanvas, which turns the computed offsets,
 * rotation and scale into the canvas transforms.
 */
using System;
using Obrinex.GtkExtensions.Compiler;
using Obrinex.GtkExtensions.Printing;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCore.Misc;

namespace Obrinex.ApoIdentCore.Reporting.LabelPrint
{
    /// <summary>
    /// prints a test label to check the printer position
    /// </summary>
    public class TestLabelPrinter
    {
        /// <summary>
        /// Created on first use by VisualRootElement. It receives the dot and the main canvas.
        /// </summary>
        private GraphicsGroup visual_root_element = null;


        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="settings">label printer settings</param>
        public TestLabelPrinter(LabelPrinterSettings settings)
        {
            // Kept for the whole job. PrintLabel and CalcSheetPosition read it without a null
            // check.
            Settings = settings;
        }


        /// <summary>
        /// print label
        /// </summary>
        public static void Print(LabelPrinterSettings settings)
        {
            // A new instance per call, so the root element and canvas always start empty.
            TestLabelPrinter printer = new(settings);
            printer.PrintLabel();
        }


        private void PrintLabel()
        {
            // Throws before any paper values or printing object are built. The message is
            // localized through Unix.Catalog.
            if (!Settings.HasPrinter)
            {
                throw new Exception(Unix.Catalog.GetString("Printer settings are invalid."));
            }

            // Paper size and indent are passed on in millimetres, as stored in the settings.
            GraphicsSize      paper_size   = new()
            {
                Width  = Settings.PaperWidthMM,
                Height = Settings.PaperHeightMM,
            };

            GraphicsPoint     paper_offset = new()
            {
                X = Settings.X_IndentMM,
                Y = Settings.Y_IndentMM,
            };

            // The orientation's numeric value times 90 is handed over as the rotation.
            int               rotation     = (int)Settings.Orientation * 90;

            Printing          printing     = null;

            // Only the Linux path receives the paper offset and rotation. Both paths get the same
            // job name and CreateLabelGraphics delegate.
            if (EnvironmentInfo.OS == Misc.OperatingSystem.Linux)
            {
                printing = new LinuxPrinting(Settings.PrinterName, TestJobName, paper_size, paper_offset, rotation, CreateLabelGraphics);
            }
            else
            {
                printing = new WindowsPrinting(Settings.PrinterName, TestJobName, paper_size, CreateLabelGraphics);
            }

            printing.PrintData();
        }


        /// <summary>
        /// create label graphics
        /// </summary>
        /// <param name='area'>area</param>
        /// <param name="compiler">compiler</param>
        protected GraphicsObject CreateLabelGraphics(GraphicsRectangle area, GenericGraphicCompiler compiler)
        {
            // Assigned first, because CalcSheetPosition uses Compiler.ReferenceDpi and the text
            // helpers use Compiler.MeasureText.
            Compiler = compiler;

            CalcSheetPosition(area);
            CreateMainCanvas(area);

            DrawCornerText();
            DrawTestText();

            // Returns MainCanvas, not VisualRootElement.
            return MainCanvas;
        }


        /// <summary>
        /// calculate sheet position
        /// </summary>
        /// <param name='area'>area</param>
        protected void CalcSheetPosition(GraphicsRectangle area)
        {
            // The label is drawn in a fixed 480 by 240 frame whatever the paper size, and
            // ScaleFactor fits it to the area.
            LabelWidth       = 480.0;
            LabelHeight      = 240.0;

            // Converts the indent from millimetres to device units. For example, 5 mm at a
            // reference dpi of 96 gives 5 / 25.4 * 96 ≈ 18.9.
            OffsetX          = Settings.X_IndentMM / 25.4 * Compiler.ReferenceDpi;
            OffsetY          = Settings.Y_IndentMM / 25.4 * Compiler.ReferenceDpi;
            ScaleFactor      = Settings.Scale;
            Rotation         = 0.0;
            TranslationX     = 0.0;
            TranslationY     = 0.0;

            // The drawing region is the area less 2.5% on each side. An area 1000 wide gives
            // DrawOffsetX 25 and DrawWidth 950.
            DrawOffsetX      = 0.025 * area.Width;
            DrawOffsetY      = 0.025 * area.Height;
            DrawWidth        = 0.95 * area.Width;
            DrawHeight       = 0.95 * area.Height;

            // safety_margin shrinks the fitted frame to 92%. eps shifts it by 1% of the region
            // size in the chosen translation.
            double safety_margin = 0.92;
            double eps       = 0.01;

            // An orientation outside these four cases leaves Rotation, TranslationX and
            // TranslationY at 0 and ScaleFactor at the plain Settings.Scale.
            switch (Settings.Orientation)
            {
            case PrinterOrientation.Degree_0:
                Rotation       = 0.0;
                // With DrawWidth 950 and DrawHeight 475: min(950 / 480, 475 / 240) ≈ 1.979, times
                // 0.92 ≈ 1.82. This factor multiplies the user scale.
                ScaleFactor   *= Math.Min(DrawWidth / LabelWidth, DrawHeight / LabelHeight) * safety_margin;
                TranslationX   = 0.0;
                TranslationY   = eps * DrawHeight;
                break;
            case PrinterOrientation.Degree_90:
                Rotation       = 90.0;
                // Quarter turns swap the label sides in the fit: min(950 / 240, 475 / 480) ≈ 0.99,
                // times 0.92 ≈ 0.91.
                ScaleFactor   *= Math.Min(DrawWidth / LabelHeight, DrawHeight / LabelWidth) * safety_margin;
                TranslationX   = 0.0;
                TranslationY   = (-1.0 + eps) * DrawWidth;
                break;
            case PrinterOrientation.Degree_180:
                Rotation       = 180.0;
                ScaleFactor   *= Math.Min(DrawWidth / LabelWidth, DrawHeight / LabelHeight) * safety_margin;
                TranslationX   = (-1.0 + eps) * DrawWidth;
                TranslationY   = (-1.0 + eps) * DrawHeight;
                break;
            case PrinterOrientation.Degree_270:
                Rotation       = 270.0;
                ScaleFactor   *= Math.Min(DrawWidth / LabelHeight, DrawHeight / LabelWidth) * safety_margin;
                // For 270 degrees the x shift is scaled from DrawHeight, not DrawWidth.
                TranslationX   = (-1.0 + eps) * DrawHeight;
                TranslationY   = 0.0;
                break;
            }
        }


        /// <summary>
        /// create main canvas
        /// </summary>
        /// <param name="area">area</param>
        protected void CreateMainCanvas(GraphicsRectangle area)
        {
            // this dot fixes the canvas width/height for A4 printers
            DrawBugFixPoint(area);

            // Transforms are added as: region offset, rotation, orientation shift, uniform scale,
            // then the indent divided by ScaleFactor. If the scale applies to that last shift, the
            // indent keeps its device-unit size.
            MainCanvas = new GraphicsGroup();

            MainCanvas.TransformGroup.Add(new GraphicsTranslate(DrawOffsetX, DrawOffsetY));
            MainCanvas.TransformGroup.Add(new GraphicsRotate(Rotation));
            MainCanvas.TransformGroup.Add(new GraphicsTranslate(TranslationX, TranslationY));
            MainCanvas.TransformGroup.Add(new GraphicsScale(ScaleFactor, ScaleFactor));
            MainCanvas.TransformGroup.Add(new GraphicsTranslate(OffsetX / ScaleFactor, OffsetY / ScaleFactor));
            VisualRootElement.Children.Add(MainCanvas);

            // A black 1-unit border around the whole 480 by 240 frame.
            GraphicsShapeRectangle border = new GraphicsShapeRectangle(0.0, 0.0, LabelWidth, LabelHeight)
            {
                Brush = new GraphicsSolidColorBrush(GraphicsColors.Transparent),
                Pen   = new GraphicsPen(new GraphicsColor(0.0, 0.0, 0.0, 1.0))
                {
                    LineWidth = 1.0,
                },
            };
            MainCanvas.Children.Add(border);
        }


        private void DrawBugFixPoint(GraphicsRectangle area)
        {
            // A black dot of radius 0.5 at the bottom centre of the area. It goes on the root
            // element, outside the transformed canvas.
            GraphicsShapeCircle point = new GraphicsShapeCircle()
            {
                Radius      = 0.5,
                X           = area.Width / 2.0,
                Y           = area.Height
            };
            point.Brush = new GraphicsSolidColorBrush(GraphicsColors.Black);
            VisualRootElement.Children.Add(point);
        }


        private void DrawCornerText()
        {
            // All four corner texts are identical and 20 high, so the width measured once from
            // lowerleft places both right-hand copies at x = 480 - width - 2. The bottom copies
            // sit at y = 240 - 20 - 2 = 218, using the font size as the text height.
            double      indent_mm    = 2.0;
            double      toplabel     = 20.0;
            GraphicsText upperleft   = CreateTestText(toplabel);
            GraphicsText upperright  = CreateTestText(toplabel);
            GraphicsText lowerleft   = CreateTestText(toplabel);
            GraphicsText lowerright  = CreateTestText(toplabel);
            double       width       = Compiler.MeasureText(lowerleft).Width;

            upperleft.Position.X     = indent_mm;
            upperleft.Position.Y     = indent_mm;
            MainCanvas.Children.Add(upperleft);

            upperright.Position.X    = LabelWidth - width - indent_mm;
            upperright.Position.Y    = indent_mm;
            MainCanvas.Children.Add(upperright);

            lowerleft.Position.X     = indent_mm;
            lowerleft.Position.Y     = LabelHeight - toplabel - indent_mm;
            MainCanvas.Children.Add(lowerleft);

            lowerright.Position.X    = LabelWidth - width - indent_mm;
            lowerright.Position.Y    = LabelHeight - toplabel - indent_mm;
            MainCanvas.Children.Add(lowerright);
        }


        private void DrawTestText()
        {
            GraphicsText testtext = CreateTestText(50.0);

            double       width    = Compiler.MeasureText(testtext).Width;

            // Centred by measured width, and vertically by font size: y = (240 - 50) / 2 = 95.
            testtext.Position.X   = (LabelWidth - width) / 2.0;

            testtext.Position.Y   = (LabelHeight - testtext.Font.FontSize) / 2.0;
            MainCanvas.Children.Add(testtext);
        }


        private GraphicsText CreateTestText(double font_size)
        {
            // Every test text is the localized job name in bold black Helvetica; only the size
            // varies.
            GraphicsText text = new GraphicsText();
            text.Brush = new GraphicsSolidColorBrush(GraphicsColors.Black);
            text.Font = new GraphicsFont()
            {
                FontSize   = font_size,
                FontName   = "Helvetica",
                FontWeight = GraphicsFontWeights.Bold
            };
            text.Text = TestJobName;
            return text;
        }


        /// <summary>
        /// visual root element
        /// </summary>
        protected GraphicsGroup VisualRootElement
        {
            get
            {
                // Created lazily, so the dot and canvas added by CreateMainCanvas land in one
                // group per instance.
                if (visual_root_element == null)
                {
                    visual_root_element = new GraphicsGroup();
                }

                return visual_root_element;
            }
        }


        /// <summary>
        /// test job name
        /// </summary>
        protected string TestJobName
        {
            get
            {
                // Localized through Unix.Catalog. It serves both as the print job name and as the
                // printed text.
                return Unix.Catalog.GetString("Test label");
            }
        }


        /// <summary>
        /// main canvas
        /// </summary>
        protected GraphicsGroup MainCanvas
        {
            get;
            set;
        }


        /// <summary>
        /// compiler
        /// </summary>
        protected GenericGraphicCompiler Compiler
        {
            get;
            set;
        }


        /// <summary>
        /// label width [mm]
        /// </summary>
        public double LabelWidth
        {
            // Set to 480 by CalcSheetPosition. It can be read publicly but only set by this class
            // and subclasses.
            get;
            protected set;
        }


        /// <summary>
        /// label height [mm]
        /// </summary>
        protected double LabelHeight
        {
            get;
            set;
        }


        /// <summary>
        /// x offset
        /// </summary>
        protected double OffsetX
        {
            // The printer indent in device units, derived from X_IndentMM and
            // Compiler.ReferenceDpi.
            get;
            set;
        }


        /// <summary>
        /// y offset
        /// </summary>
        protected double OffsetY
        {
            get;
            set;
        }


        /// <summary>
        /// scale factor
        /// </summary>
        protected double ScaleFactor
        {
            // Settings.Scale times the orientation's fit factor. CreateMainCanvas also divides the
            // indent by it.
            get;
            set;
        }


        /// <summary>
        /// rotation
        /// </summary>
        protected double Rotation
        {
            // Set by CalcSheetPosition to 0, 90, 180 or 270 for the four known orientations.
            get;
            set;
        }


        /// <summary>
        /// translation x
        /// </summary>
        protected double TranslationX
        {
            get;
            set;
        }


        /// <summary>
        /// translation y
        /// </summary>
        protected double TranslationY
        {
            get;
            set;
        }


        /// <summary>
        /// draw x offset
        /// </summary>
        protected double DrawOffsetX
        {
            // Each equals 2.5% of the area, and DrawWidth and DrawHeight equal 95%.
            get;
            set;
        }


        /// <summary>
        /// draw y offset
        /// </summary>
        protected double DrawOffsetY
        {
            get;
            set;
        }


        /// <summary>
        /// draw width
        /// </summary>
        protected double DrawWidth
        {
            get;
            set;
        }


        /// <summary>
        /// draw height
        /// </summary>
        protected double DrawHeight
        {
            get;
            set;
        }


        /// <summary>
        /// label printer settings
        /// </summary>
        protected LabelPrinterSettings Settings
        {
            // Set once in the constructor and read during printing and layout.
            get;
            set;
        }


        /// <summary>
        /// label printer
        /// </summary>
        public static TestLabelPrinter LabelPrinter
        {
            get;
            set;
        }
    }
}
