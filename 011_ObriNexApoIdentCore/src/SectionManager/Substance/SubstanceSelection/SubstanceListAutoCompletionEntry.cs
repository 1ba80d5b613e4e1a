/*
 * Represents one substance name offered by auto-completion, together with the single
 * classification type chosen from its classifications and, for quantification only, its analysis
 * type. The constructor reduces the classifications to one type. CompareTo orders entries so that
 * identified names come first and unclassified names come last, with alphabetical order inside
 * those groups.
 */
using System;
using System.Collections.Generic;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;

namespace Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection
{
    public class SubstanceListAutoCompletionEntry : IComparable<SubstanceListAutoCompletionEntry>
    {
        #region Constructor

        public SubstanceListAutoCompletionEntry(string substance_name, List<IdentClassification> classifications, AnalysisType analysis_type)
        {
            this.SubstanceName = substance_name;

            // The analysis type is kept only for quantification; for any other type the property
            // keeps its default value.
            if (analysis_type == AnalysisType.Quantification)
                this.AnalysisType = analysis_type;

            foreach (IdentClassification cls in classifications)
            {
                ClassificationType classification_type = cls.ClassificationType;

                // Keeps the smallest enum value seen. A current value of Undefined is always
                // replaced, so the first classification is taken as the start value. With no
                // classifications, the property keeps its default.
                if (classification_type < this.ClassificationType || this.ClassificationType == ClassificationType.Undefined)
                    this.ClassificationType = classification_type;
            }
        }

        #endregion

        #region Operators

        /// <summary>
        /// Orders entries into bands: Identified and DifferentRestrictedSimilarity first, other
        /// classified entries next, Undefined last. Names decide the order inside the first and
        /// last bands, and also when the other entry is DifferentInadequateSimilarity or
        /// SafetyPositive. Invariant-culture comparison keeps the order independent of the user's
        /// locale.
        /// </summary>
        public int CompareTo(SubstanceListAutoCompletionEntry other)
        {
            if (this.ClassificationType == ClassificationType.Undefined && other.ClassificationType != ClassificationType.Undefined)
                return 1;

            if (this.ClassificationType != ClassificationType.Undefined && other.ClassificationType == ClassificationType.Undefined)
                return -1;

            if (this.ClassificationType == ClassificationType.Undefined && other.ClassificationType == ClassificationType.Undefined)
                return string.Compare(this.SubstanceName, other.SubstanceName, StringComparison.InvariantCulture);

            if (this.ClassificationType == ClassificationType.Identified || this.ClassificationType == ClassificationType.DifferentRestrictedSimilarity)
            {
                if (other.ClassificationType == ClassificationType.Identified || other.ClassificationType == ClassificationType.DifferentRestrictedSimilarity)
                    return string.Compare(this.SubstanceName, other.SubstanceName, StringComparison.InvariantCulture);
                return -1;
            }

            if (other.ClassificationType == ClassificationType.DifferentInadequateSimilarity || other.ClassificationType == ClassificationType.SafetyPositive)
                return string.Compare(this.SubstanceName, other.SubstanceName, StringComparison.InvariantCulture);

            // Reached when this entry is in the middle band and the other entry is in the first
            // band, or has a type not named above.
            return 1;
        }

        #endregion

        #region Properties

        public string SubstanceName { get; private set; } = string.Empty;

        public ClassificationType ClassificationType { get; private set; }

        public AnalysisType AnalysisType { get; private set; }

        #endregion
    }

}
