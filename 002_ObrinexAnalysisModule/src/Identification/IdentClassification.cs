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
