/*
 * Holds one application's description as loaded from its XML description file and turns a set of
 * model results into a classification. Classify walks the Classifiers list in order and returns
 * the first classifier whose criteria accept every single result, falling back to
 * NoResultClassifier. Compare evaluates one bound of a criterion. Read and Write pass the whole
 * object to DataSerializer, from a path or stream and to a path.
 */
using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.Common.IO;
using Obrinex.Spectroscopy.Method;
using Obrinex.GuiExtensions.GuiDescrptions;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.PlsStructure
{
     /// <summary>
    /// Structure for one stand alone application with the localized information, description and validation guide.
    /// The actual models and classifiers are global and are independent.
    /// Several Applications can validate the same model.
    /// </summary>
    [DataContract]
    public class PlsnApplication
    {
        #region Public Methods

        /// <summary>
        /// A classifier applies only if, for every single result, the criterion with the same model
        /// id passes both its lower and its upper check. List order settles ties, because the
        /// earliest matching classifier wins. With no single results the inner loop never runs, so
        /// the first classifier is returned. With no classifiers NoResultClassifier is returned.
        /// </summary>
        public PlsnClassifier Classify(PlsnResultSet result)
        {
            foreach (var classifier in Classifiers)
            {
                var criteria_apply = true;
                foreach (var single_result in result.SingleResults)
                {

                    // First throws InvalidOperationException when this classifier has no criterion
                    // for the result's model id, and that ends the whole classification.
                    var criteria = classifier.DetectionCriteria.First(c => c.ModelId == single_result.ModelId);

                    // Example: a lower limit of 10 with GreaterThanOrEqual and an upper limit of
                    // 20 with LessThan accept 10 ≤ content < 20. A content of 20 passes this check
                    // but fails the upper one.
                    if (!Compare(criteria.LowerLimitComparisonOperator, criteria.LowerLimitInPercent, single_result.ContentInPercent))
                    {
                        criteria_apply = false;
                        break;
                    }

                    criteria_apply = Compare(criteria.UpperLimitComparisonOperator, criteria.UpperLimitInPercent, single_result.ContentInPercent);
                    if (!criteria_apply)
                        break;
                }

                if (criteria_apply)
                {
                    return classifier;
                }
            }

            return NoResultClassifier;
        }

        /// <summary>
        /// The measured value is always the left operand, so GreaterThan means value &gt;
        /// reference. An operator value outside the four enum members makes the check fail.
        /// </summary>
        private bool Compare(PlsnDetectionCriterion.ComparisonOperator operation, double reference_value, double value)
        {
            switch (operation)
            {
                case PlsnDetectionCriterion.ComparisonOperator.GreaterThanOrEqual:
                    return value >= reference_value;

                case PlsnDetectionCriterion.ComparisonOperator.GreaterThan:
                    return value > reference_value;

                case PlsnDetectionCriterion.ComparisonOperator.LessThanOrEqual:
                    return value <= reference_value;

                case PlsnDetectionCriterion.ComparisonOperator.LessThan:
                    return value < reference_value;
                default:
                    return false;
            }

        }

        public static PlsnApplication Read(string file_path)
        {
            return DataSerializer.Read<PlsnApplication>(file_path);
        }

        public static PlsnApplication Read(Stream stream)
        {
            return DataSerializer.Read<PlsnApplication>(stream);
        }

        public static void Write(PlsnApplication data, string file_path)
        {
            DataSerializer.Write(data, file_path);
        }

        #endregion Public Methods

        #region Properties
        /// <summary>
        /// Order fixes the element sequence for data contract serialization, so renumbering or
        /// renaming members changes the layout of stored files.
        /// </summary>
        [DataMember(Order = 1)]
        public string ApplicationId { get; set; }

        [DataMember(Order = 2)]
        public string ApplicationName { get; set; }

        [DataMember(Order = 3)]
        public string AccessDefName { get; set; }


        [DataMember(Order = 4)]
        public string SubstanceName { get; set; }


        [DataMember(Order = 5)]
        public string LatinName { get; set; }

        [DataMember(Order = 6)]
        public SubstanceType SubstanceType { get; set; }

        [DataMember(Order = 7)]
        public bool HasValidationDocument { get; set; }
                [DataMember(Order = 8)]
        public bool HasAdditionalTestDocument { get; set; }

        /// <summary>
        /// Classify searches this list in order, and the first full match wins.
        /// </summary>
        [DataMember(Order = 9)]
        public List<PlsnClassifier> Classifiers { get; set; } = new();

        /// <summary>
        /// Result if no classifier is applying.
        /// </summary>
        [DataMember(Order = 10)]
        public PlsnClassifier NoResultClassifier { get; private set; } = new ();

        [DataMember(Order = 11)]
        public PlsnSep Sep { get; set; } = new ();

        [DataMember(Order = 12)]
        public List<PlsnModelData> ModelData { get; set; } = new ();

        [DataMember(Order = 13)]
        public string Advice { get; set; }

        [DataMember(Order = 14)]
        public Form SampleForm { get; set; }

        [DataMember(Order = 15)]
        public PrintForm TestReportSampleForm { get; set; }

        [DataMember(Order = 16)]
        public PrintForm LabelPrintForm { get; set; }
        #endregion Properties
    }

}
