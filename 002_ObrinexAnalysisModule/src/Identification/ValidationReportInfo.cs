using System.Collections.Generic;

namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// Validation figures of the ident model that the German validation pages of a test report
    /// print, per classification. Values are texts as the report shows them.
    /// </summary>
    public static class ValidationReportInfo
    {
        /// <summary>
        /// Spectra types of the validation: A builds the database, B validates it, C is field
        /// data for optimisation.
        /// </summary>
        public enum ValidationTypes
        {
            A,
            B,
            C
        }

        public class ClassificationReportInfo
        {
            public string ClassificationName { get; set; } = string.Empty;

            public UsedBatches UsedBatchesTable { get; set; } = new UsedBatches();

            public Validations ValidationsTable { get; set; } = new Validations();

            public Statistics StatisticsTable { get; set; } = new Statistics();

            public NeighborDistances DistancesTable { get; set; } = new NeighborDistances();

            public Demarcations DemarcationsTable { get; set; } = new Demarcations();
        }

        /// <summary>
        /// Number of batches per substance and spectra type.
        /// </summary>
        public class UsedBatches
        {
            public Dictionary<string, Dictionary<ValidationTypes, string>> Substances { get; set; } = new();
        }

        public class Validations
        {
            public Dictionary<ValidationTypes, string> FalsePositive { get; set; } = new();
        }

        public class Statistics
        {
            public Dictionary<ValidationTypes, string> Specificities { get; set; } = new();

            public Dictionary<ValidationTypes, string> DetectionRates { get; set; } = new();
        }

        /// <summary>
        /// The chemometric neighbours (most similar spectra), nearest first, with their distance in
        /// the main and the second model.
        /// </summary>
        public class NeighborDistances
        {
            public Dictionary<string, Distance> Distances { get; set; } = new();
        }

        public class Distance
        {
            public string MainModel { get; set; } = string.Empty;

            public string SecondModel { get; set; } = string.Empty;
        }

        /// <summary>
        /// Kind of demarcation per related substance.
        /// </summary>
        public class Demarcations
        {
            public Dictionary<string, string> Entries { get; set; } = new();
        }
    }
}
