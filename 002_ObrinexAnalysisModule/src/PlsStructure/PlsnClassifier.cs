/*
 * Describes one outcome of an application's classification: an id, a display name, and one
 * detection criterion per model, all of which must hold for this outcome to be chosen.
 */
using Obrinex.AnalysisModule.PlsnStructure;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.PlsStructure
{
    /// <summary>
    /// One result for one spectrum
    /// </summary>
    [Serializable]
    [DataContract]
    public class PlsnClassifier
    {
        public const string NO_RESULT_CLASSIFIER_ID = "NoClassifierResult";

        /// <summary>
        /// True only when Id equals the constant exactly; a fresh instance has a null Id and
        /// reports false.
        /// </summary>
        public bool IsNoResult { get { return this.Id == NO_RESULT_CLASSIFIER_ID; } }

        #region Properties
        [DataMember(Order = 1)]
        public string Id { get; set; }

        [DataMember(Order = 2)]
        public string Name { get; set; }

        [DataMember(Order = 3)]
        public List<PlsnDetectionCriterion> DetectionCriteria { get; set; } = new ();


        #endregion Properties
    }
}
