using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule
{
    /// <summary>
    /// A model class of an analysis server (ident or quantifier module).
    /// </summary>
    [DataContract]
    public abstract class AnalysisModelClass
    {
        [DataMember]
        public string Id { get; set; } = string.Empty;

        [DataMember]
        public string Name { get; set; } = string.Empty;
    }
}
