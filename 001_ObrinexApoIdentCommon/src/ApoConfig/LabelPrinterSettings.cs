/*
 * Stores the label printer choice and the label geometry and maps them to a PrinterSettings XML
 * element. The geometry is the paper size name, orientation, width, height, x and y indents in
 * millimetres, and scale. Init sets defaults meaning no printer, Read overlays stored values, and
 * WriteToXml writes them back. Clone copies every stored value, and SettingsChanged compares the
 * printer name with the Stashed copy. Numbers are always parsed and formatted with the en-US
 * culture, so the file reads the same under any system locale.
 */
using System;
using System.Globalization;
using System.Xml;
using Obrinex.Unix;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    /// <summary>
    /// Contains all label printer settings
    /// </summary>
    public class LabelPrinterSettings : SettingsTemplate<LabelPrinterSettings>
    {
        #region constants

        /// <summary>
        /// HasPrinter compares PrinterName against this value, and Read substitutes it for an empty
        /// stored name. It therefore marks "no printer" both in memory and in the file.
        /// </summary>
        public static readonly string NO_PRINTER = Catalog.GetString("None");
        public static readonly string NO_PAPER_SIZE = Catalog.GetString("No paper size");
        public const string PRINTER_SETTINGS_TAG = "PrinterSettings";
        private const string NAME_TAG = "Name";
        private const string SIZE_TAG = "Size";
        private const string ORIENTATION_TAG = "Orientation";
        private const string WIDTH_TAG = "Width";
        private const string HEIGHT_TAG = "Height";
        private const string X_INDENT_TAG = "X_Indent";
        private const string Y_INDENT_TAG = "Y_Indent";
        private const string SCALE_TAG = "Scale";

        #endregion

        #region constructors

        public LabelPrinterSettings()
        {
        }

        public LabelPrinterSettings(XmlNode printer_settings_node) : base(printer_settings_node)
        {
        }

        #endregion

        #region overrides

        protected override void Init(XmlNode parent_node = null)
        {
            // A fixed en-US culture keeps a point as the decimal separator. So 12.5 is written as
            // "12.5" and parsed back correctly even where the system locale uses a comma.
            Culture = new CultureInfo("en-US");
            PrinterName = NO_PRINTER;
            PaperSize = NO_PAPER_SIZE;
            Orientation = PrinterOrientation.Degree_0;

            // Sizes and indents default to 0 and Scale to 1.
            PaperWidthMM = 0;
            PaperHeightMM = 0;
            X_IndentMM = 0;
            Y_IndentMM = 0;
            Scale = 1;

            base.Init(parent_node);
        }

        /// <summary>
        /// Read properties from xml node
        /// </summary>
        /// <param name="printer_settings_node"> xml node to read from </param>
        protected override void Read(XmlNode printer_settings_node)
        {
            // If the name element is missing, the method returns at once, leaving every other
            // field at its default even if its element exists. An empty name becomes NO_PRINTER.
            try
            {
                // name
                var name_node = printer_settings_node.SelectNodes(NAME_TAG)[0];
                PrinterName = name_node.InnerText;
                if (string.IsNullOrEmpty(PrinterName) == true)
                {
                    PrinterName = NO_PRINTER;
                }
            }
            catch (Exception) 
            {
                return;
            }

            try
            {
                // size
                var size_node = printer_settings_node.SelectNodes(SIZE_TAG)[0];
                PaperSize = size_node.InnerText;
                if (string.IsNullOrEmpty(PaperSize) == true)
                {
                    PaperSize = NO_PAPER_SIZE;
                }
            }
            catch (Exception)
            {
            }

            try
            {
                // orientation
                var orientation_node = printer_settings_node.SelectNodes(ORIENTATION_TAG)[0];
                // Orientation names are matched case-insensitively against PrinterOrientation; an
                // unknown name keeps the current value.
                Orientation = (PrinterOrientation)Enum.Parse(typeof(PrinterOrientation), orientation_node.InnerText, true);
            }
            catch (Exception) 
            {
            }

            try
            {
                // width
                var width_node = printer_settings_node.SelectNodes(WIDTH_TAG)[0];
                // Each number has its own try, so one bad value only keeps that field's current
                // value and the rest are still read.
                PaperWidthMM = double.Parse(width_node.InnerText, Culture);
            }
            catch (Exception)
            {
            }

            try
            {
                // height
                var height_node = printer_settings_node.SelectNodes(HEIGHT_TAG)[0];
                PaperHeightMM = double.Parse(height_node.InnerText, Culture);
            }
            catch (Exception)
            {
            }

            try
            {
                // x indent
                var x_indent_node = printer_settings_node.SelectNodes(X_INDENT_TAG)[0];
                X_IndentMM = double.Parse(x_indent_node.InnerText, Culture);
            }
            catch (Exception)
            {
            }

            try
            {
                // y indent
                var y_indent_node = printer_settings_node.SelectNodes(Y_INDENT_TAG)[0];
                Y_IndentMM = double.Parse(y_indent_node.InnerText, Culture);
            }
            catch (Exception)
            {
            }

            try
            {
                // scale
                var y_indent_node = printer_settings_node.SelectNodes(SCALE_TAG)[0];
                Scale = double.Parse(y_indent_node.InnerText, Culture);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Write this instance to a xml document
        /// </summary>
        /// <param name="doc"> document where to write contents. </param>
        /// <param name="parent"> parent node where to add the contents node </param>
        public override void WriteToXml(XmlDocument doc, XmlNode parent)
        {
            // printer settings node
            XmlNode printer_settings_node = doc.CreateElement(PRINTER_SETTINGS_TAG);
            parent.AppendChild(printer_settings_node);

            // name node
            XmlNode name_node = doc.CreateElement(NAME_TAG);
            name_node.InnerText = PrinterName;
            printer_settings_node.AppendChild(name_node);

            // size node
            XmlNode size_node = doc.CreateElement(SIZE_TAG);
            size_node.InnerText = PaperSize;
            printer_settings_node.AppendChild(size_node);

            // orientation node
            XmlNode orientation_node = doc.CreateElement(ORIENTATION_TAG);
            orientation_node.InnerText = Orientation.ToString();
            printer_settings_node.AppendChild(orientation_node);

            // width node
            XmlNode width_node = doc.CreateElement(WIDTH_TAG);
            // Formatted with the same culture Read parses with, so values round-trip unchanged.
            width_node.InnerText = PaperWidthMM.ToString(Culture);
            printer_settings_node.AppendChild(width_node);

            // height node
            XmlNode height_node = doc.CreateElement(HEIGHT_TAG);
            height_node.InnerText = PaperHeightMM.ToString(Culture);
            printer_settings_node.AppendChild(height_node);

            // x_indent node
            XmlNode x_indent_node = doc.CreateElement(X_INDENT_TAG);
            x_indent_node.InnerText = X_IndentMM.ToString(Culture);
            printer_settings_node.AppendChild(x_indent_node);

            // y_indent node
            XmlNode y_indent_node = doc.CreateElement(Y_INDENT_TAG);
            y_indent_node.InnerText = Y_IndentMM.ToString(Culture);
            printer_settings_node.AppendChild(y_indent_node);

            // scale node
            XmlNode scale_node = doc.CreateElement(SCALE_TAG);
            scale_node.InnerText = Scale.ToString(Culture);
            printer_settings_node.AppendChild(scale_node);
        }

        public override LabelPrinterSettings Clone()
        {
            var printer = new LabelPrinterSettings();

            printer.PrinterName = this.PrinterName;
            printer.PaperSize = this.PaperSize;
            printer.Orientation = this.Orientation;

            printer.PaperWidthMM = this.PaperWidthMM;
            printer.PaperHeightMM = this.PaperHeightMM;
            printer.X_IndentMM = this.X_IndentMM;
            printer.Y_IndentMM = this.Y_IndentMM;
            printer.Scale = this.Scale;
            // The clone gets its own CultureInfo built from the culture name instead of sharing
            // this instance.
            printer.Culture = new CultureInfo(this.Culture.ToString());

            return printer;
        }

        protected override bool SettingsChanged()
        {
            // Without a stashed copy there is nothing to compare, so nothing counts as changed.
            if (Stashed == null)
            {
                return false;
            }

            // Only the printer name is compared, so changing size, orientation, indents or scale
            // alone returns false.
            if (Stashed.PrinterName != PrinterName)
            {
                return true;
            }

            return false;
        }

        #endregion

        #region properties

        public string PrinterName { get; set; }

        public string PaperSize { get; set; }

        public PrinterOrientation Orientation { get; set; }

        public double PaperWidthMM { get; set; }

        public double PaperHeightMM { get; set; }

        public double X_IndentMM { get; set; }

        public double Y_IndentMM { get; set; }

        public double Scale { get; set; }

        /// <summary>
        /// True for any name other than NO_PRINTER, including names that no longer match an
        /// installed printer.
        /// </summary>
        public bool HasPrinter => this.PrinterName != NO_PRINTER;

        private CultureInfo Culture { get; set; }

        #endregion
    }
}
