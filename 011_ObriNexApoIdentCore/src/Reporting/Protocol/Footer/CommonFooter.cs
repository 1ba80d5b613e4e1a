namespace Obrinex.ApoIdentCore.Reporting.Protocol.Footer;

using Obrinex.AnalysisModule;
    
using Obrinex.Common;
using Obrinex.PdfLib;
using Obrinex.Unix;


public class CommonFooter : IDraw
{
        
    public bool Draw(PdfArgs args)
    {
        args.Layout.SetFont(PdfFontTypes.HELVETICA_BOLD, 5.0, PdfColors.Black);
        // Y starts 10 units past InnerPageHeight, so the footer sits below the body area.
        args.Layout.YPosition = args.Layout.InnerPageHeight + 10.0;
        args.Layout.XPosition = 0.0;
        
        string text = string.Format(Catalog.GetString("Page {0} of {1}"), args.State.CurrentPage, args.State.TotalPages);
        args.Layout.AddFooter(text, PdfTextAlignments.Right);

        args.Layout.SetFont(PdfFontTypes.HELVETICA, 5.0, PdfColors.Black);
        args.Layout.Feed(args.Layout.ParagraphBoundingBox.Height + 2.0);

        args.Layout.XPosition = 0.0;
        text = $"{ApoIdentInfo.COPYRIGHT}\n{Catalog.GetString("www.obrinex.com")}";
        args.Layout.AddFooter(text);

        args.Layout.XPosition = 120.0;
        text = $"NextStep Apo-Ident {ApoIdentInfo.FullVersion}";

        // Reports that are not measurable stop here, with only the version line in the middle
        // column and no third column.
        if (!args.Info.IsMeasurable)
        {
            args.Layout.AddFooter(text);
            return true;
        }

        string softwareName = args.Info.AnalysisType == AnalysisType.Identification ?
            DefaultNames.IdentServer.PRODUCTNAME : DefaultNames.QuantifierServer.PRODUCTNAME;

        // A null module version prints as nothing after the product name, which is chosen by
        // whether the analysis type is Identification.
        text += string.Format("\n{0} {1}", softwareName, args.Info.AnalysisModuleVersion ?? string.Empty);
        args.Layout.AddFooter(text);

        args.Layout.XPosition = 240.0;
        text = "SGS: {0}\n{1}: {2}\n{3}";
        text = string.Format(text, args.Info.Serial,
            Catalog.GetString("White Reference"), args.Info.WhiteReference,
            args.Info.AnalysisMethodVersion);

        args.Layout.AddFooter(text);

        return true;
    }
}
