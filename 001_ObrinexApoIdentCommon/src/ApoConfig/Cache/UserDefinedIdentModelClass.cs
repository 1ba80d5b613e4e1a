/*
 * Wraps an IdentModelClass with a format version for data-contract serialization.
 */
using System.Runtime.Serialization;
using Obrinex.AnalysisModule.Identification;


namespace Obrinex.ApoIdentCommon.ApoConfig.Cache
{

    [DataContract]
    public class UserDefinedIdentModelClass
    {

        public UserDefinedIdentModelClass()
        {
        }

        public UserDefinedIdentModelClass(IdentModelClass model_class)
        {
            ModelClass = model_class;
        }


        /// <summary>
        /// Defaults to 2.0; ModelExtension.Read treats any other value as a legacy file.
        /// </summary>
        [DataMember(Order = 1)]
        public System.Version Version { get; set; } = new(2, 0);


        [DataMember(Order = 2)]
        public IdentModelClass ModelClass { get; set; }
    }
}
