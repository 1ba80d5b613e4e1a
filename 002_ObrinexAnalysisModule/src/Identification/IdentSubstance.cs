using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// A substance of a classification with its names. ModelClass and Classification are set by
    /// <see cref="IdentModelClass.InitResolver"/>, not stored.
    /// </summary>
    [DataContract]
    public class IdentSubstance : IIdentSubstance
    {
        /// <summary>
        /// Shown (and stored) where a name is not known.
        /// </summary>
        public const string NOT_AVAILABLE = "n/a";

        [DataMember]
        public string Id { get; set; } = string.Empty;

        [DataMember]
        public string PrimaryDefaultName { get; set; } = string.Empty;

        [DataMember]
        public string PrimaryLatinName { get; set; } = string.Empty;

        [DataMember]
        public List<string> OtherDefaultNames { get; set; } = new List<string>();

        [DataMember]
        public List<string> OtherLatinNames { get; set; } = new List<string>();

        [DataMember]
        public List<IdentSample> Samples { get; set; } = new List<IdentSample>();

        [DataMember]
        public string AdditionalSubstanceInfo { get; set; } = string.Empty;

        [DataMember]
        public bool CanInsert { get; set; }

        [DataMember]
        public bool IsVisible { get; set; }

        [DataMember]
        public string PdfLinkAdditionalTest { get; set; } = string.Empty;

        [DataMember]
        public BAKMarkingState BAKMarking { get; set; }

        public bool FromUserSelected { get; set; }

        public IdentClassification Classification { get; set; }

        public IdentModelClass ModelClass { get; set; }

        public AnalysisType AnalysisType => ModelClass?.DatabaseInfo?.AnyalysisType ?? AnalysisType.Invalid;

        /// <summary>
        /// Similarity (0..1) of the best of this substance's names to the name last given to
        /// <see cref="FindFuzzyParameters"/>.
        /// </summary>
        public double FuzzyScore { get; private set; }

        /// <summary>
        /// The name that matched best in the last <see cref="FindFuzzyParameters"/>; the primary
        /// default name before any search.
        /// </summary>
        public string BestReferenceName
        {
            get { return best_reference_name ?? PrimaryDefaultName; }
            private set { best_reference_name = value; }
        }

        private string best_reference_name;

        /// <summary>
        /// Primary and other default and Latin names, without empty ones.
        /// </summary>
        public HashSet<string> AllSubstanceNames
        {
            get
            {
                return new[] { PrimaryDefaultName, PrimaryLatinName }
                    .Concat(OtherDefaultNames ?? new List<string>())
                    .Concat(OtherLatinNames ?? new List<string>())
                    .Where(n => !string.IsNullOrEmpty(n))
                    .ToHashSet();
            }
        }

        public bool HasAlternativeNames => AllSubstanceNames.Count > 1;

        public HashSet<string> GetSynonyms(HashSet<string> exclude)
        {
            HashSet<string> synonyms = AllSubstanceNames;
            synonyms.ExceptWith(exclude);
            return synonyms;
        }

        /// <summary>
        /// Rates each name against <paramref name="reference_substance_name"/> (case ignored) and
        /// keeps the best as <see cref="BestReferenceName"/> and <see cref="FuzzyScore"/>; a name
        /// identical to it scores 1.
        /// </summary>
        public void FindFuzzyParameters(string reference_substance_name)
        {
            FuzzyScore = 0;
            best_reference_name = null;

            foreach (string name in AllSubstanceNames)
            {
                double score = name == reference_substance_name ? 1.0 : FuzzyMatch.Similarity(name, reference_substance_name);
                if (score > FuzzyScore || best_reference_name == null)
                {
                    FuzzyScore = score;
                    best_reference_name = name;
                }

                if (score >= 1.0)
                {
                    break;
                }
            }
        }
    }
}
