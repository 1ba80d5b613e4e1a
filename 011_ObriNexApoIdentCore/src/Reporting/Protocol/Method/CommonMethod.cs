/*
 * Draws a report's method section as label and value rows: measurement type, device, substance
 * class, model, sample and substance IDs, and the report file name. Draw stores the arguments and
 * runs three steps in order, stopping at the first that returns false. Each step leaves Y on its
 * last drawn row, and the next step begins by feeding past it. Subclasses replace the model rows
 * by overriding DrawModelProperties.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Method;

using System.IO;

using Obrinex.Spectroscopy;
using Obrinex.PdfLib;
using Obrinex.Unix;
using Obrinex.ApoIdentCore.Reporting.ReportData;

public class CommonMethod : IDraw
{
    protected Layout Layout => this.Args.Layout;
    protected ReportInfo Info => this.Args.Info;
    /// <summary>
    /// Set on each Draw call. Layout and Info read through it, so they are usable only after Draw
    /// has stored the arguments.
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

        // Moves below the file-name row that DrawProtocolFile leaves pending.
        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

		return true;
	}

	protected bool DrawDeviceProperties()
	{
        // Opens the section with the paragraph gap and resets the font to the reference size,
        // because the header drawers set their own fonts.
        this.Layout.Feed(this.Args.ReferenceParagraphFeed);
        this.Layout.SetFont(
            PdfFontTypes.HELVETICA,
            this.Args.ReferenceFontSize, 
            PdfColors.Black);

        this.Layout.XPosition = 0.0;
        if (! this.Layout.AddParagraph(Catalog.GetString("Type of measurement:")))
        {
            return false;
        }

        // The measurement type is this base text plus a suffix picked by spectrum and probe type.
        // For example, Reflectance with FiberTransflectForbitSampleChamber adds "with Sample
        // Insert". Any other spectrum type keeps only the base text with its trailing comma and
        // space.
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

		// The device row is not fed past here; DrawModelProperties does that first.
		return this.Layout.AddParagraph(value);
	}

    protected virtual bool DrawModelProperties()
    {
        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

        this.Layout.XPosition = 0.0;
        if (!this.Layout.AddParagraph(Catalog.GetString("Substance class:")))
        {
            return false;
        }

        string value = $"{this.Info.SubstanceClass}";

        this.Layout.XPosition = this.Args.ReferenceTabIndent;
        if (!this.Layout.AddParagraph(value))
        {
            return false;
        }

        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

        this.Layout.XPosition = 0.0;
        if (!this.Layout.AddParagraph(Catalog.GetString("Model:")))
        {
            return false;
        }

        // "(added)" is appended directly, with no space, when AccessDatabaseType is
        // TemporaryAdded.
        value = this.Info.Version;
        if (Info.AccessDatabaseType == Obrinex.AnalysisModule.Authentication.AccessDatabaseType.TemporaryAdded)
        {
           value += Catalog.GetString("(added)");
        }

        this.Layout.XPosition = this.Args.ReferenceTabIndent;
        if (!this.Layout.AddParagraph(value))
        {
            return false;
        }

        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

        this.Layout.XPosition = 0.0;
        if (!this.Layout.AddParagraph(Catalog.GetString("Sample/Substance ID:")))
        {
            return false;
        }

        // Joined as MatchId/SelectedSubstanceId, for example 12/345.
        value = this.Info.MatchId + "/" + this.Info.SelectedSubstanceId;

        this.Layout.XPosition = this.Args.ReferenceTabIndent;
        if (!this.Layout.AddParagraph(value))
        {
            return false;
        }

        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

        this.Layout.XPosition = 0.0;
        // Only the label is drawn here; DrawProtocolFile puts the file name on the same row.
        if (!this.Layout.AddParagraph(Catalog.GetString("Report:")))
        {
            return false;
        }
        
        return true;
    }

    protected bool DrawProtocolFile()
    {
        this.Layout.XPosition = this.Args.ReferenceTabIndent;
        // GetFileName keeps the last path segment and returns null for a null path. A null or
        // empty result becomes a single space, so AddParagraph always gets text.
        string value = Path.GetFileName(this.Info.PdfFileFullName);
        
        if (string.IsNullOrEmpty(value))
		{
			value = " ";
		}

        return this.Layout.AddParagraph(value);
	}
}
