using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.Spectroscopy;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.PlsnStructure
{
    /// <summary>
    /// Contains the result data of all models for one sample spectrum.
    /// </summary>
    [DataContract]
    [Serializable]
    public class PlsnResultSet
    {
        #region Constructors
        /// <summary>
        /// Defaults avoid null strings and a null list. Absorbance alone stays null until set.
        /// </summary>
        public PlsnResultSet()
        {
            Identifier = string.Empty;
            Date = DateTime.MinValue;
            Absorbance = null;
            AnalysisMethodeVersion = string.Empty;
            SingleResults = new List<PlsnSingleResult>();
        }

        #endregion Constructors

        #region Properties
        /// <summary>
        /// Holds the identifier of the spectrum.
        /// </summary>
        [DataMember(Order = 1)]
        public string Identifier { get; set; }

        /// <summary>
        /// Holds the creation date of the spectrum.
        /// </summary>
        [DataMember(Order = 2)]
        public DateTime Date { get; set; }

        /// <summary>
        /// Holds the absorbance data of the spectrum.
        /// </summary>
        [DataMember(Order = 3)]
        public DataSet Absorbance { get; set; }

        /// <summary>
        /// extra version number for code behind or validation data
        /// </summary>
        [DataMember(Order = 4)]
        public string AnalysisMethodeVersion { get; set; }

        /// <summary>
        /// Classify iterates this list, so each entry's ModelId must have a criterion in every
        /// classifier.
        /// </summary>
        [DataMember(Order = 5)]
        public List<PlsnSingleResult> SingleResults { get; set; }
        #endregion Properties

    }
}
