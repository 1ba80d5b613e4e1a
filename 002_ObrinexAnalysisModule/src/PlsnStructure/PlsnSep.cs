/*
 * Holds how a prediction error band is shown: how many standard errors it spans and the number
 * format. A static table maps 1, 2 or 3 sigma to the usual coverage percentages.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.PlsnStructure
{
    /// <summary>
    /// Structure Error bar of Prediction model 
    /// </summary>
    [DataContract]
    public class PlsnSep
    {
        #region Public Methods

        /// <summary>
        /// Example: NumberOfSigma 2 returns 95.4. Any value other than 1, 2 or 3, including the
        /// default 0, throws KeyNotFoundException.
        /// </summary>
        public double GetStandardStatisticalPercentage()
        {
            return StandardStatisticalPercentages[NumberOfSigma];
        }

        #endregion Public Methods

        #region Properties
        public static Dictionary<int,double> StandardStatisticalPercentages { get; private set; } = new()
        {
            {
                1, 68.3
            },
            {
                2, 95.4
            },
            {
                3, 99.7
            },
        };
        [DataMember(Order = 1)]
        public int NumberOfSigma { get; set; }

        /// <summary>
        /// Format of printing value e.g. "00.0"
        /// </summary>
        [DataMember(Order = 2)]
        public string OutputFormat { get; set; }
        #endregion Properties
    }
}
