namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// How far the NIR identification covers a substance's classification, ordered from best to
    /// worst (lists sort by it): identified on its own, only within a group of restricted
    /// similarity (identity test needed), inadequately similar (identity test needed), not
    /// measurable (complementary test needed), and classifications the user defined.
    /// </summary>
    public enum ClassificationType
    {
        Undefined,
        Identified,
        DifferentRestrictedSimilarity,
        DifferentInadequateSimilarity,
        SafetyPositive,
        EP_FHR_M8
    }
}
