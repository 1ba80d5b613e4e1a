namespace Obrinex.AnalysisModule.Identification.Result
{
    /// <summary>
    /// One reference sample of the ranking list of an identification, with its scores against the
    /// measured spectrum.
    /// </summary>
    public class NormalizedPcaMatch
    {
        public string EvaluationClassificationName { get; set; } = string.Empty;

        public string ClassificationName { get; set; } = string.Empty;

        public string SampleId { get; set; } = string.Empty;

        public double Significance { get; set; }

        public double Correlation { get; set; }

        public double Confidence { get; set; }

        public double Distance { get; set; }
    }
}
