using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.GuiExtensions.GuiDescrptions
{
    /// <summary>
    /// Unit of a field's value, picked from Choices; DefaultValue is the Value of the preset choice.
    /// </summary>
    [DataContract]
    public class Unit
    {
        [DataMember(Order = 1)]
        public string Id { get; set; }

        [DataMember(Order = 2)]
        public string DefaultValue { get; set; }

        [DataMember(Order = 3)]
        public List<Choice> Choices { get; set; } = new List<Choice>();
    }
}
