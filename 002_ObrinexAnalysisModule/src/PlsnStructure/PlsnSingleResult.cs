/*
 * Holds one model's prediction for a sample: the model id used to pick detection criteria, the
 * content in percent, and its standard error.
 */
using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.PlsnStructure
{
    [DataContract]
    public class PlsnSingleResult
    {
        #region Constructors

        public PlsnSingleResult()
        {
       }

        #endregion Constructors

        #region Properties
        [DataMember(Order = 1)]
        public string ModelId { get; set; }

        [DataMember(Order = 2)]
        public string ModelName { get; set; }

        /// <summary>
        /// Classify compares this value against the criterion limits, and reports show it with
        /// OutputFormat.
        /// </summary>
        [DataMember(Order = 3)]
        public double ContentInPercent { get; set; }

        /// <summary>
        /// From prediction model only
        /// </summary>
        [DataMember(Order = 5)]
        public double StandardError { get; set; }
        #endregion Properties
    }
}
