using System.Runtime.Serialization;

namespace Obrinex.GuiExtensions.GuiDescrptions
{
    /// <summary>
    /// One selectable value and the label shown for it.
    /// </summary>
    [DataContract]
    public class Choice
    {
        [DataMember(Order = 1)]
        public string Value { get; set; }

        [DataMember(Order = 2)]
        public string Label { get; set; }
    }
}
