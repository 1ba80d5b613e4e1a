using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.GuiExtensions.GuiDescrptions
{
    [DataContract]
    public class Section
    {
        [DataMember(Order = 1)]
        public string Id { get; set; }

        [DataMember(Order = 2)]
        public string Title { get; set; }

        /// <summary>
        /// Where the title stands: above the fields or left of them.
        /// </summary>
        [DataMember(Order = 3)]
        public LabelLocation LabelLocation { get; set; }

        /// <summary>
        /// Number of grid columns the fields are placed in.
        /// </summary>
        [DataMember(Order = 4)]
        public int Columns { get; set; }

        [DataMember(Order = 5)]
        public List<Field> Fields { get; set; } = new List<Field>();
    }
}
