using System.Runtime.Serialization;

namespace Obrinex.GuiExtensions.GuiDescrptions
{
    /// <summary>
    /// One input field of a section, placed at Row/Column (from 1) of the section's grid.
    /// </summary>
    [DataContract]
    public class Field
    {
        [DataMember(Order = 1)]
        public string Id { get; set; }

        [DataMember(Order = 2)]
        public string Label { get; set; }

        [DataMember(Order = 3)]
        public FieldEditor Editor { get; set; }

        [DataMember(Order = 4)]
        public int Row { get; set; }

        [DataMember(Order = 5)]
        public int Column { get; set; }

        [DataMember(Order = 6)]
        public bool Required { get; set; }

        /// <summary>
        /// The field's value becomes part of file names (e.g. the batch).
        /// </summary>
        [DataMember(Order = 7)]
        public bool UseForFileName { get; set; }

        [DataMember(Order = 8)]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Limits of a decimal field; null means no limit.
        /// </summary>
        [DataMember(Order = 9)]
        public double? Min { get; set; }

        [DataMember(Order = 10)]
        public double? Max { get; set; }

        /// <summary>
        /// Unit chosen beside the value, or null.
        /// </summary>
        [DataMember(Order = 11)]
        public Unit Unit { get; set; }

        /// <summary>
        /// The field holds an expiry date of the sample; the earliest of these fields is used.
        /// </summary>
        [DataMember(Order = 12)]
        public bool UseForExpiryDate { get; set; }

        /// <summary>
        /// The field holds the sample's manufacturer; the values of these fields are joined.
        /// </summary>
        [DataMember(Order = 13)]
        public bool UseForManufacturer { get; set; }
    }
}
