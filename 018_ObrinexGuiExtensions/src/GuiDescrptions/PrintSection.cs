/*
 * One printed section of a PrintForm: an optional title field above fields whose Row counts from
 * this section.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.GuiExtensions.GuiDescrptions
{
    [DataContract]
    public class PrintSection
    {
        [DataMember(Order = 1)]
        public PrintField Title { get; set; }

        [DataMember(Order = 2)]
        public List<PrintField> Fields { get; set; } = new List<PrintField>();

        public bool HasTitle => Title != null;
    }
}
