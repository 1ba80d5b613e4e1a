using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.GuiExtensions.GuiDescrptions
{
    /// <summary>
    /// Description of an input form: sections of fields that the GUI builds its entries from.
    /// </summary>
    [DataContract]
    public class Form
    {
        /// <summary>
        /// Id of the extension (e.g. application) the form belongs to.
        /// </summary>
        [DataMember(Order = 1)]
        public string ExtensionId { get; set; }

        [DataMember(Order = 2)]
        public string Title { get; set; }

        [DataMember(Order = 3)]
        public List<Section> Sections { get; set; } = new List<Section>();
    }
}
