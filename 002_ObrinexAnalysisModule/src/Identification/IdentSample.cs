using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// A reference sample of a substance in the ident model.
    /// </summary>
    [DataContract]
    public class IdentSample
    {
    }
}
