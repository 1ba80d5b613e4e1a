/*
 * Declares the error kinds the PDF creator can report, and one model class: a named group of
 * substances plus the page it starts on in the generated overview. Equality, hashing and ordering
 * use the class name only, so List.Contains, Find and Sort in PdfModelStructure match classes
 * across two structures by name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.Pdf.SubstanceOverview
{
    public enum OverviewErrorType
    {
        None,
        NoAvailablePdf,
        NotMeasurablePdf,
        NoNewPdf
    }

    [DataContract]
    [Serializable]
    public class PdfModelClassEntry
        : IComparable<PdfModelClassEntry>
    {
        public PdfModelClassEntry()
        {
            ModelClassName = string.Empty;
            Substances = new List<PdfSubstanceEntry>();
            PageNumber = 0;
        }

        #region Object overrides

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if ((object)this == obj)
            {
                return true;
            }

            var casted_object = obj as PdfModelClassEntry;
            if (casted_object == null)
            {
                return false;
            }

            // Entries with the same name are equal even when their substances differ.
            return ModelClassName == casted_object.ModelClassName;
        }
        public override int GetHashCode()
        {
            return ModelClassName.GetHashCode();
        }
        #endregion

        #region Clone, CompareTo

        /// <summary>
        /// With clone_substances false the copy keeps name and page number but has an empty
        /// substance list, which the difference operator fills selectively.
        /// </summary>
        public PdfModelClassEntry Clone(bool clone_substances)
        {
            var clone = new PdfModelClassEntry();

            clone.ModelClassName = ModelClassName;
            clone.PageNumber = PageNumber;
            if (clone_substances)
            {
                foreach (PdfSubstanceEntry substance in Substances)
                {
                    clone.Substances.Add(substance.Clone());
                }
            }
            return clone;
        }

        public int CompareTo(PdfModelClassEntry other)
        {
            // Culture-sensitive string comparison of the names; throws if other is null.
            return ModelClassName.CompareTo(other.ModelClassName);
        }

        #endregion

        [DataMember(Name = "Substances")]
        public List<PdfSubstanceEntry> Substances
        {
            get; set;
        }

        [DataMember(Name = "ModelClassName")]
        public string ModelClassName
        {
            get; set;
        }

        /// <summary>
        /// Not serialized; written by the PDF creator's simulated layout pass.
        /// </summary>
        [IgnoreDataMember]
        public int PageNumber { get; set; }
    }
}
