/*
 * Draws the method section for a quantification report as rows: analytical method, device, model,
 * and then the PDF and CSV file names. It implements IDraw directly, not through CommonMethod.
 * Draw runs the three steps in order and stops at the first false. Each step ends on a drawn row,
 * and the next step feeds past it.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Method;

using System.IO;

using Obrinex.Spectroscopy;
using Obrinex.PdfLib;
using Obrinex.Unix;
using Obrinex.ApoIdentCore.Reporting.ReportData;

public class QuantificationnMethod : IDraw
{
    protected Layout Layout => this.Args.Layout;
    protected ReportInfo Info => this.Args.Info;
    /// <summary>
    /// Assigned by Draw; Layout and Info read through it.
    /// </summary>
    protected PdfArgs Args { get; set; }

    public bool Draw(PdfArgs args)
    {
        this.Args = args;

        if (!this.DrawDeviceProperties())
        {
            return false;
        }

        if (!this.DrawModelProperties())
        {
            return false;
        }

        if (!this.DrawProtocolFile())
        {
            return false;
        }

        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

        return true;
    }

    protected bool DrawDeviceProperties()
    {
        this.Layout.Feed(this.Args.ReferenceParagraphFeed);
        this.Layout.SetFont(
            PdfFontTypes.HELVETICA,
            this.Args.ReferenceFontSize,
            PdfColors.Black);

        this.Layout.XPosition = 0.0;

        if (!this.Layout.AddParagraph(Catalog.GetString("Analytical Method:")))
        {
            return false;
        }

        // The suffix rules match CommonMethod. Transflectance gets the insert text. Under
        // reflectance, the two transflect sample-chamber probes get "with Sample Insert" and any
        // other probe gets diffuse reflectance. Other spectrum types keep only the base text.
        string value = Catalog.GetString("NIR spectroscopy (Ph. Eur 11.0/2.2.40)") + ", ";

        if (this.Info.SpectrumType == SpectrumType.FiberTransflectance)
        {
            value += Catalog.GetString("with Transflectance Insert");
        }
        else if (this.Info.SpectrumType == SpectrumType.Reflectance)
        {
            // Logic should be aligned with Viewer
            if (this.Info.ProbeType == ProbeType.TransflectForbitSampleChamber ||
                this.Info.ProbeType == ProbeType.FiberTransflectForbitSampleChamber)
            {
                value += Catalog.GetString("with Sample Insert");
            }
            else
            {
                value += Catalog.GetString("using diffuse reflectance");
            }
        }

        this.Layout.XPosition = this.Args.ReferenceTabIndent;
        if (!this.Layout.AddParagraph(value))
        {
            return false;
        }

        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

        this.Layout.XPosition = 0.0;
        if (!this.Layout.AddParagraph(Catalog.GetString("Device:")))
        {
            return false;
        }

        value = string.Format(Catalog.GetString("Name: {0} / Serial Number: {1}"), this.Info.DeviceName, this.Info.OemSerialNumber);

        this.Layout.XPosition = this.Args.ReferenceTabIndent;

        return this.Layout.AddParagraph(value);
    }

    protected virtual bool DrawModelProperties()
    {
        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

        this.Layout.XPosition = 0.0;
        if (!this.Layout.AddParagraph(Catalog.GetString("Model:")))
        {
            return false;
        }

        // The model row shows QuantificationIdentifier. There are no substance class or sample ID
        // rows and no Report label.
        string value = this.Info.QuantificationIdentifier;

        this.Layout.XPosition = this.Args.ReferenceTabIndent;
        if (!this.Layout.AddParagraph(value))
        {
            return false;
        }


        return true;
    }

    protected bool DrawProtocolFile()
    {
        // Each file name goes on its own row at the tab indent, with no label. GetFileName returns
        // null for a null path, and ?? turns that into an empty string.
        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);
        this.Layout.XPosition = this.Args.ReferenceTabIndent;
        string value = Path.GetFileName(this.Info.PdfFileFullName) ?? string.Empty;

        if (!this.Layout.AddParagraph(value))
        {
            return false;
        }

        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

        // The CSV row is left pending, and Draw feeds past it.
        value = Path.GetFileName(this.Info.CsvFileFullName) ?? string.Empty;
        return this.Layout.AddParagraph(value);
    }
}
