using System;
using System.Collections.Generic;
using Obrinex.AnalysisModule.NeighborResults;
using Obrinex.Spectroscopy;

namespace Obrinex.AnalysisModule.Identification.Result
{
    /// <summary>
    /// Result of an identification by the ident module: the ranking list (PCA), the library match
    /// (RNN, optional), the rating against its lower limit and the back projections for the plot.
    /// </summary>
    public class ApoIdentResultSet
    {
        /// <summary>
        /// Ranking list, best match first.
        /// </summary>
        public List<NormalizedPcaMatch> PcaMatches { get; set; } = new List<NormalizedPcaMatch>();

        public NeighborResultList RnnResult { get; set; }

        public bool HasRnnResult => RnnResult != null && RnnResult.Count > 0;

        /// <summary>
        /// Whether the best match lies in the classification of the selected substance.
        /// </summary>
        public bool ClassificationMatch { get; set; }

        /// <summary>
        /// Rating of the selected substance, 0..1.
        /// </summary>
        public double Rating { get; set; }

        /// <summary>
        /// Lowest rating that still identifies the substance, 0..1.
        /// </summary>
        public double MinRating { get; set; }

        /// <summary>
        /// Identified: the classification matches and the rating reaches its limit.
        /// </summary>
        public bool TruePositive => ClassificationMatch && Rating >= MinRating;

        public string MatchId { get; set; } = string.Empty;

        public double MatchRating { get; set; }

        public DataSet SpectrumBackProjection { get; set; }

        public DataSet MatchBackProjection { get; set; }

        /// <summary>
        /// Name and date of the identifier (model) that gave this result.
        /// </summary>
        public string IdentifierName { get; set; } = string.Empty;

        public DateTime Date { get; set; }

        public string AnalysisMethodVersion { get; set; } = string.Empty;
    }
}
