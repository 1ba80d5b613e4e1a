using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.GuiExtensions.GuiDescrptions
{
    /// <summary>
    /// Layout of printed fields (test report, label): an optional title and sections of fields.
    /// </summary>
    [DataContract]
    public class PrintForm
    {
        [DataMember(Order = 1)]
        public PrintField Title { get; set; }

        [DataMember(Order = 2)]
        public List<PrintSection> Sections { get; set; } = new List<PrintSection>();

        public bool HasTitle => Title != null;
    }
}
