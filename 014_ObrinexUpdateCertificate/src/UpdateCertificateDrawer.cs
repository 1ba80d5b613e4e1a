/*
 * Builds a one-page, A4 portrait PDF certificate confirming that a software update of an analysis
 * module was installed, then optionally opens it in the system's default viewer. The static entry
 * points create a private instance that normalises the version string and holds the locale,
 * analysis type and date. Draw then picks the output path, lays out a frame, embedded images and
 * localized text blocks at fixed positions, and saves. The localized text comes from small
 * switch-based properties keyed on the locale, and some also depend on the analysis type. The same
 * properties build the default file name, so GetOutFilename returns the name Draw uses when no
 * path is given.
 */
using System;
using System.IO;
using System.Reflection;
using Obrinex.Common.I18n;
using Obrinex.Common;
using System.Globalization;
using Obrinex.PdfLib;
using Obrinex.AnalysisModule;
using Obrinex.Unix;
using System.Diagnostics;

namespace Obrinex.UpdateCertificate
{
    public class UpdateCertificateDrawer
    {
        /// <summary>
        /// Draws and saves in one call; a null or empty file makes the PDF go into a fresh temp
        /// subdirectory.
        /// </summary>
        public static void Run(string version, DateTime date, AnalysisType analysis_type, CatalogLocale.LocaleType locale, string file = null, bool show_after_drawing = true)
        {
            var ucd = new UpdateCertificateDrawer(version, date, analysis_type, locale);
            ucd.Draw(file, show_after_drawing);
        }

        /// <summary>
        /// Builds a throwaway instance only to compute the default file name, without drawing
        /// anything.
        /// </summary>
        public static string GetOutFilename(string version, DateTime date, AnalysisType analysis_type, CatalogLocale.LocaleType locale)
        {
            var ucd = new UpdateCertificateDrawer(version, date, analysis_type, locale);
            return ucd.FileName;
        }

        /// <summary>
        /// Printed as the last text line, under the managing-director title.
        /// </summary>
        private string BossField { get; set; } = "John Doe";

        /// <summary>
        /// Only the major and minor numbers are kept, plus the next two dash-separated parts. For
        /// example, "3.2.1-5-abc" splits into ["3.2.1","5","abc"] and then ["3","2","1"], giving
        /// "3.2-5-abc". Input with fewer than two dashes, or no dot before the first dash, throws
        /// IndexOutOfRangeException.
        /// </summary>
        private UpdateCertificateDrawer(string version, DateTime date, AnalysisType analysis_type, CatalogLocale.LocaleType locale)
        {
            AnalysisType = analysis_type;
            Locale       = locale;
            Date         = date;

            string[] version_split = version.Split('-');
            string[] parts         = version_split[0].Split('.');
            Version                = $"{parts[0]}.{parts[1]}-{version_split[1]}-{version_split[2]}";
        }

        private void Draw(string file, bool show_after_drawing)
        {
            // The path must be known before the Layout exists, because Layout is constructed with
            // it.
            string file_path = CreateSavePath(file);
            Layout = new Layout(PdfPageSizes.A4_PORTRAIT, file_path);
            Layout.PDF.SetAuthor("ObriNex GmbH");
            Layout.PDF.SetTitle(Catalog.GetString("Update Certificate"));
            Layout.PDF.SetSubject(Catalog.GetString("Update Certificate"));
            Layout.SimulateDrawing = false;

            int color = PdfColors.Red;
            // The frame and the module/version text share this color, so Quantification swaps the
            // default red for a fixed value in both places.
            if (AnalysisType == AnalysisType.Quantification)
            {
                color = 0x109010;
            }

            // Mirrors the margins so the frame rectangle, sized to the inner page, sits centered
            // on the sheet.
            Layout.LeftMargin  = Layout.RightMargin;
            Layout.LowerMargin = Layout.UpperMargin;
            var r = new PdfRect(0, 0, Layout.InnerPageWidth, Layout.InnerPageHeight);
            Layout.AddRectangle(r, 2.0, color);

            var assembly      = Assembly.GetExecutingAssembly();

            double width      = 0;
            double x          = 0;
            double y          = 0;
            var    p          = new PdfPoint(0, 0);

            // Logo
            using (var stream = assembly.GetManifestResourceStream("logo.png"))
            {
                // The logo is 200 units narrower than the inner page and centered. For example, an
                // inner width of 500 gives width 300 at x = 100. PdfBitmapScales.X scales the
                // height from this width.
                width = Layout.InnerPageWidth - 200.0;
                x     = (Layout.InnerPageWidth - width) / 2.0;
                y     = 20.0;

                p.X = x;
                p.Y = y;

                var bitmap = new Bitmap(stream);
                Layout.AddBitmap(bitmap, p, PdfBitmapScales.X, width);
            }

            // Certificate for software-update
            Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, 65, PdfColors.Black);
            // Each text block resets X to 0 and uses centered alignment, so it is centered across
            // the full inner width at its own fixed Y.
            Layout.XPosition = 0;
            Layout.YPosition = 150;
            Layout.AddParagraph(CertificateField, PdfTextAlignments.Center);
            Layout.SetFont(PdfFontTypes.HELVETICA, 20, PdfColors.Black);
            Layout.XPosition = 0;
            Layout.YPosition = 270;
            Layout.AddParagraph(SoftwareUpdateField, PdfTextAlignments.Center);

            // Ident or Quantifier module
            Layout.SetFont(PdfFontTypes.HELVETICA, 35, color);
            Layout.XPosition = 0;
            Layout.YPosition = 350;
            Layout.AddParagraph(ModuleField, PdfTextAlignments.Center);

            // Version
            Layout.SetFont(PdfFontTypes.HELVETICA, 35, color);
            Layout.XPosition = 0;
            Layout.YPosition = 450;
            Layout.AddParagraph(Version, PdfTextAlignments.Center);

            // Successfully installed
            Layout.SetFont(PdfFontTypes.HELVETICA, 20, PdfColors.Black);
            Layout.XPosition = 0;
            Layout.YPosition = 550;
            Layout.AddParagraph(InstalledField, PdfTextAlignments.Center);

            // The bottom block uses a width 100 units short of the inner width, so the line starts
            // at x = 50 and lies 50 units above the inner page height.
            width = Layout.InnerPageWidth - 100.0;
            x     = (Layout.InnerPageWidth - width) / 2.0;
            y     = Layout.InnerPageHeight - 50.0;

            // Boss
            using (var stream = assembly.GetManifestResourceStream("mth.png"))
            {
                // Places the signature image 30 units in from the line start and 70 units above
                // the line, at a fixed width of 125.
                p.X = x + 30;
                p.Y = y - 70;

                var bitmap = new Bitmap(stream);
                Layout.AddBitmap(bitmap, p, PdfBitmapScales.X, 125);
            }

            // Line
            Layout.AddHorizontalLine(x, y, width, 1.0);

            Layout.SetFont(PdfFontTypes.HELVETICA, 12, PdfColors.Black);
            // The date label starts 180 units from the inner right edge, 17 units above the line.
            Layout.XPosition = Layout.InnerPageWidth - 180;
            Layout.YPosition = y - 17;
            Layout.AddParagraph(DateField);

            // The date value goes right after the label, with a 5-unit gap. The gap is measured
            // with the current 12-point font, so the font must be set before MeasureString.
            width             = Layout.MeasureString(DateField);
            Layout.XPosition += width + 5;
            Layout.AddParagraph(InstallationDateField);

            // Recomputes the same line start as before, because width was overwritten by the label
            // measurement.
            width     = Layout.InnerPageWidth - 100.0;
            x         = (Layout.InnerPageWidth - width) / 2.0;
            Layout.XPosition = x;
            // Steps below the line's Y for the title, then another 15 units for the name.
            Layout.YPosition += 18;
            Layout.AddParagraph(CeoField);
            Layout.YPosition += 15;
            Layout.AddParagraph(BossField);

            // The file must be saved before it is opened in the viewer below.
            Layout.Save();

            if (show_after_drawing)
            {
                // UseShellExecute lets the operating system open the PDF with the application
                // associated with its file type.
                var default_viewer = new System.Diagnostics.Process();
                default_viewer.StartInfo = new ProcessStartInfo(file_path)
                {
                    UseShellExecute = true
                };
                default_viewer.Start();
            }
        }

        private string CreateSavePath(string file)
        {
            if (!string.IsNullOrEmpty(file))
                return file;

            // A new GUID-named directory per call keeps repeated runs with the same FileName from
            // overwriting each other.
            string basedir  = Path.GetTempPath();
            string tmp_path = Path.Combine(basedir, Guid.NewGuid().ToString());
            Directory.CreateDirectory(tmp_path);
            return Path.Combine(tmp_path, FileName);
        }

        private string FileName
        {
            get
            {
                // For example, English with Identification and version "3.2-5-abc" gives
                // "IdentModule-3.2-5-abc-Update-Certificate.pdf".
                return $"{ModuleField}-{Version}-Update-{CertificateField}.pdf";
            }
        }

        private string CertificateField
        {
            get
            {
                switch (Locale)
                {
                    case CatalogLocale.LocaleType.DE_DE: return "Zertifikat";
                    case CatalogLocale.LocaleType.PT_BR: return "Certificado";
                    default:                             return "Certificate";
                }
            }
        }

        private string ModuleField
        {
            get
            {
                // Every analysis type other than Identification gets the Quantifier name. All
                // non-German locales, PT_BR included, use the English spelling.
                if (Locale == CatalogLocale.LocaleType.DE_DE)
                {
                    if (AnalysisType == AnalysisType.Identification)
                    {
                        return "IdentModul";
                    }
                    else
                    {
                        return "QuantifierModul";
                    }
                }
                else
                {
                    if (AnalysisType == AnalysisType.Identification)
                    {
                        return "IdentModule";
                    }
                    else
                    {
                        return "QuantifierModule";
                    }
                }
            }
        }

        private string SoftwareUpdateField
        {
            get
            {
                switch (Locale)
                {
                    case CatalogLocale.LocaleType.DE_DE: return "Das Software-Update";
                    case CatalogLocale.LocaleType.PT_BR: return "Atualização de software";
                    default:                             return "Software-Update";
                }
            }
        }

        private string InstalledField
        {
            get
            {
                switch (Locale)
                {
                    case CatalogLocale.LocaleType.DE_DE: return "wurde erfolgreich installiert.";
                    case CatalogLocale.LocaleType.PT_BR: return "instalado com sucesso.";
                    default:                             return "successfully installed";
                }
            }
        }

        public String InstallationDateField
        {
            get
            {
                // en-GB is the fallback for locales without their own case. The "d" short-date
                // pattern gives day/month/year, with slashes for en-GB and pt-BR and dots for
                // de-DE.
                CultureInfo culture = new CultureInfo("en-GB");
                switch (Locale)
                {
                    case CatalogLocale.LocaleType.DE_DE: culture = new CultureInfo("de-DE"); break;
                    case CatalogLocale.LocaleType.PT_BR: culture = new CultureInfo("pt-BR"); break;
                }
                return Date.ToString("d", culture);
            }
        }

        private string CeoField
        {
            get
            {
                switch (Locale)
                {
                    case CatalogLocale.LocaleType.DE_DE: return "Geschäftsleitung ObriNex GmbH";
                    case CatalogLocale.LocaleType.PT_BR: return "Diretor administrativo da ObriNex";
                    default:                             return "Managing Director ObriNex GmbH";
                }
            }
        }

        private string DateField
        {
            get
            {
                switch (Locale)
                {
                    case CatalogLocale.LocaleType.DE_DE: return "Datum";
                    case CatalogLocale.LocaleType.PT_BR: return "Data";
                    default:                             return "Date";
                }
            }
        }

        private CatalogLocale.LocaleType Locale { get; set; }
        private AnalysisType             AnalysisType { get; set; }
        private string                   Version { get; set; }
        private DateTime                 Date { get; set; }

        /// <summary>
        /// Null until Draw assigns it, so Draw is the only member that uses it.
        /// </summary>
        private Layout Layout { get; set; }
    }
}
