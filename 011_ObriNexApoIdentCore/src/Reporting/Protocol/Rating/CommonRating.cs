/*
 * Draws the valuation row: the rating and its lower bound as percentages with one decimal, with
 * the bound running to 100%.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol.Rating;

using Obrinex.PdfLib;
using Obrinex.Unix;
    
public class CommonRating : 
    IDraw
{
    public bool Draw(PdfArgs args)
    {
        args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height);
        args.Layout.Feed(0.6 * args.ReferenceParagraphFeed);

        args.Layout.SetFont(PdfFontTypes.HELVETICA, args.ReferenceFontSize, PdfColors.Black);

        string minPercent = (args.Info.MinRating * 100.0).ToString("f1");
        string percent = (args.Info.Rating * 100.0).ToString("f1");

        // It is possible that ident server calculate zero distance (i.e. 0% rating)
        if (! args.Info.IsMatch && 
            minPercent == percent)
        {
            // If the result is not a match but both values round to the same text, the shown
            // rating drops 0.1 below the bound. For example, MinRating 0.95 and Rating 0.9499 both
            // give 95.0, so 94.9 is printed.
            percent = ((args.Info.MinRating * 100.0) - 0.1).ToString("f1");
        }

        string text = string.Format(Catalog.GetString("Valuation: {0}% (bounds {1}% to 100%)"), percent, minPercent);

        if (!args.Layout.AddParagraph(text))
        {
            return false;
        }

        args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + args.ReferenceLineDistance);

        return true;
    }
}
