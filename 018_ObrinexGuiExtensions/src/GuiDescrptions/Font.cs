/*
 * A serializable font description: its size, then its style, in that member order.
 */
using System.Runtime.Serialization;

namespace Obrinex.GuiExtensions.GuiDescrptions
{
    [DataContract]
    public class Font
    {
        [DataMember(Order = 1)]
        public FontSize Size { get; set; }

        [DataMember(Order = 2)]
        public FontStyle Style { get; set; }
    }
}
