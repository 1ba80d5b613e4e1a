namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// Kind of result an analysis gave: a rough (PCA) identification, an identification matched in
    /// the library (RNN), a quantification, or none.
    /// </summary>
    public enum AnalysisResultType
    {
        NoResult,
        RoughIdentification,
        LibraryMatchIdentification,
        Quantification
    }
}
