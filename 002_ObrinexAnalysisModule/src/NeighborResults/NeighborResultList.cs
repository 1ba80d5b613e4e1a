using System.Collections.Generic;
using System.Linq;
using Obrinex.Common.I18n;

namespace Obrinex.AnalysisModule.NeighborResults
{
    /// <summary>
    /// Library match (RNN) of an identification: hits, best first.
    /// </summary>
    public class NeighborResultList : List<NeighborResultUnit>
    {
        /// <summary>
        /// Whether a classifier of the best hit could not decide (neutral result).
        /// </summary>
        public bool HasFirstRowNeutralValues => Count > 0 && this[0].SingleResults.Any(r => r.ResultType == NeighborResultType.Neutral);
    }

    /// <summary>
    /// One hit: the classification and reference it gave and each single classifier's verdict.
    /// </summary>
    public class NeighborResultUnit
    {
        public string EvaluationIMClassificationName { get; set; } = string.Empty;

        public string ResponseId { get; set; } = string.Empty;

        public List<NeighborClassifierResultUnit> SingleResults { get; set; } = new List<NeighborClassifierResultUnit>();
    }

    public class NeighborClassifierResultUnit
    {
        /// <summary>
        /// Name of the single classifier.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        public string ClassificationName { get; set; } = string.Empty;

        public NeighborResultType ResultType { get; set; }
    }

    public enum NeighborResultType
    {
        [I18NEnumGetString("positive")]
        Positive,
        [I18NEnumGetString("negative")]
        Negative,
        [I18NEnumGetString("neutral")]
        Neutral
    }
}
