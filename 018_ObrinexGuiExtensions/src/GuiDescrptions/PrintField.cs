using System.Runtime.Serialization;

namespace Obrinex.GuiExtensions.GuiDescrptions
{
    /// <summary>
    /// One printed entry: label and value at Row (relative to its section) and Column.
    /// </summary>
    [DataContract]
    public class PrintField
    {
        [DataMember(Order = 1)]
        public string Id { get; set; }

        [DataMember(Order = 2)]
        public string Label { get; set; }

        /// <summary>
        /// The value printed after the label; filled in before printing.
        /// </summary>
        [DataMember(Order = 3)]
        public string OutputValue { get; set; }

        [DataMember(Order = 4)]
        public int Row { get; set; }

        [DataMember(Order = 5)]
        public int Column { get; set; }

        /// <summary>
        /// Label and value go into two columns instead of one text.
        /// </summary>
        [DataMember(Order = 6)]
        public bool SeparateLableAndOutput { get; set; }

        [DataMember(Order = 7)]
        public Font Font { get; set; } = new Font();
    }
}
