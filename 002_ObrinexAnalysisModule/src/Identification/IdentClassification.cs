using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// A classification of the ident model: a named group of substances the model tells apart as
    /// its <see cref="ClassificationType"/> says.
    /// </summary>
    [DataContract]
    public class IdentClassification
    {
        [DataMember]
        public string Id { get; set; } = string.Empty;

        [DataMember]
        public string Name { get; set; } = string.Empty;

        [DataMember]
        public ClassificationType ClassificationType { get; set; }

        [DataMember]
        public List<IdentSubstance> Substances { get; set; } = new List<IdentSubstance>();

        /// <summary>
        /// Validation figures for the test report; null where the server gave none.
        /// </summary>
        public ValidationReportInfo.ClassificationReportInfo ReportInfo { get; set; }

        /// <summary>
        /// Default name to Latin name of the substances of this classification, except
        /// <paramref name="exclude"/> (null: all).
        /// </summary>
        public Dictionary<string, string> GetSubstanceNames(IdentSubstance exclude)
        {
            var names = new Dictionary<string, string>();
            foreach (IdentSubstance substance in Substances)
            {
                if (substance == exclude)
                {
                    continue;
                }

                names[substance.PrimaryDefaultName] = substance.PrimaryLatinName;
            }

            return names;
        }

        /// <summary>
        /// Classifications the pharmacy added itself (user-defined substances).
        /// </summary>
        public bool IsUserDefined => ClassificationType == ClassificationType.EP_FHR_M8;

        /// <summary>
        /// Whether the NIR model can measure the substances: identified, restricted or inadequate
        /// similarity; not for not measurable, user-defined or undefined classifications.
        /// </summary>
        public bool IsNirMeasurable
        {
            get
            {
                return ClassificationType == ClassificationType.Identified
                    || ClassificationType == ClassificationType.DifferentRestrictedSimilarity
                    || ClassificationType == ClassificationType.DifferentInadequateSimilarity;
            }
        }
    }
}
