using Obrinex.Unix;

namespace Obrinex.AnalysisModule
{
    /// <summary>
    /// The analysis a substance is examined with, and so the analysis server (ident module or
    /// quantifier module) that does it. Invalid while nothing is selected.
    /// </summary>
    public enum AnalysisType
    {
        Invalid,
        Identification,
        Quantification
    }

    public static class AnalysisTypeExtension
    {
        /// <summary>
        /// Name of the analysis module product, as printed in report footers.
        /// </summary>
        public static string GetProductName(this AnalysisType analysis_type)
        {
            switch (analysis_type)
            {
                case AnalysisType.Identification:
                    return Catalog.GetString("IdentModule");
                case AnalysisType.Quantification:
                    return Catalog.GetString("QuantifierModule");
                default:
                    return string.Empty;
            }
        }
    }
}
