/*
 * Describes one prediction model within an application: its id, name, value limits, display order,
 * and the label shown next to its result.
 */
using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.PlsnStructure
{
    [DataContract]
    public class PlsnModelData
    {
        #region Constructors

        public PlsnModelData()
        {
        }


        #endregion Constructors

        #region Properties
        /// <summary>
        /// This must match the ModelId of a detection criterion in every classifier. The empty
        /// default fails the PLSM_ddd format check.
        /// </summary>
        [DataMember(Order = 1)]
        public string Id { get; set; } = string.Empty;

        [DataMember(Order = 2)]
        public string Name { get; set; }

        [DataMember(Order = 3)]
        public double LowerLimit { get; set; }

        [DataMember(Order = 4)]
        public double UpperLimit { get; set; }

        /// <summary>
        /// define the order in GUI for display
        /// </summary>
        /// <value>Default value is 1.</value>
        [DataMember(Order = 5)]
        public int Order { get; set; } = 1;

        [DataMember(Order = 6)]
        public string Label { get; set; }
        #endregion Properties
    }
}
