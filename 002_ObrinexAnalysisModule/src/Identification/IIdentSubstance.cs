using System.Collections.Generic;

namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// A substance as the substance lists show it: names, classification, model class and the
    /// state of a name search.
    /// </summary>
    public interface IIdentSubstance
    {
        HashSet<string> AllSubstanceNames { get; }
        bool HasAlternativeNames { get; }
        AnalysisType AnalysisType { get; }
        string Id { get; }
        string PrimaryDefaultName { get; }
        string PrimaryLatinName { get; }
        List<string> OtherDefaultNames { get; }
        List<string> OtherLatinNames { get; }
        List<IdentSample> Samples { get; }
        string AdditionalSubstanceInfo { get; }
        bool CanInsert { get; }
        bool IsVisible { get; }
        string PdfLinkAdditionalTest { get; }
        BAKMarkingState BAKMarking { get; }
        bool FromUserSelected { get; set; }
        IdentClassification Classification { get; }
        IdentModelClass ModelClass { get; }
        double FuzzyScore { get; }
        string BestReferenceName { get; }
    }
}
