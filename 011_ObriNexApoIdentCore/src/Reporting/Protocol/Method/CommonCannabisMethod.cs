/*
 * Changes the method section so that, after the substance class row, it shows THC and CBD model ID
 * rows in place of the base model, sample ID and report label rows. Each row draws its label at X
 * 0 and its value at the tab indent on the same Y. It then feeds by the last paragraph's height
 * plus ReferenceLineDistance.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Method;

using Obrinex.PdfLib;
using Obrinex.Unix;
    
public class CommonCannabisMethod : CommonMethod
{

    protected override bool DrawModelProperties()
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
        if (!this.Layout.AddParagraph(Catalog.GetString("THC model ID:")))
        {
            return false;
        }

        value = this.Info.THCModelId;

        this.Layout.XPosition = this.Args.ReferenceTabIndent;
        if (!this.Layout.AddParagraph(value))
        {
            return false;
        }

        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

        this.Layout.XPosition = 0.0;
        if (!this.Layout.AddParagraph(Catalog.GetString("CBD model ID:")))
        {
            return false;
        }

        value = this.Info.CBDModelId;

        this.Layout.XPosition = this.Args.ReferenceTabIndent;
        if (!this.Layout.AddParagraph(value))
        {
            return false;
        }

        // The method ends on a fresh row at X 0, so the protocol file name that Draw adds next
        // sits at the tab indent of a row with no label.
        this.Layout.Feed(this.Layout.ParagraphBoundingBox.Height + this.Args.ReferenceLineDistance);

        this.Layout.XPosition = 0.0;

        return true;
    }

}
