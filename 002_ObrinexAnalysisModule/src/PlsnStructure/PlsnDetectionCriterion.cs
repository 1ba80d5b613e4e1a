/*
 * Holds one classifier's bounds on one model's predicted content: a lower and an upper limit in
 * percent, each with its own comparison operator.
 */
using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.PlsnStructure
{
    [DataContract]
    public class PlsnDetectionCriterion
    {
        #region Enumerations

        /// <summary>
        /// Each operator is applied with the measured value on the left and the limit on the right.
        /// An unset operator defaults to LessThan, the first member.
        /// </summary>
        public enum ComparisonOperator
        {
            LessThan,
            LessThanOrEqual,
            GreaterThan,
            GreaterThanOrEqual
        }

        #endregion Enumerations


        #region Constructors

        public PlsnDetectionCriterion()
        {
          
        }


        #endregion Constructors

        #region Properties
            [DataMember(Order = 1)]
        public string ModelId { get; set; }

        [DataMember(Order = 2)]
        public string ModelName { get; set; }

        [DataMember(Order = 3)]
        public double LowerLimitInPercent { get; set; }

        [DataMember(Order = 4)]
        public ComparisonOperator LowerLimitComparisonOperator { get; set; }

        [DataMember(Order = 5)]
        public double UpperLimitInPercent { get; set; }

        [DataMember(Order = 6)]
        public ComparisonOperator UpperLimitComparisonOperator { get; set; }
        #endregion Properties
    }
}
