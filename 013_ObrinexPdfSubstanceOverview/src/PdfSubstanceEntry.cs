/*
 * Describes one substance in the overview: its identifier, default and Latin names, and
 * classification details. Identity comes from SubstanceId alone, which List.Contains relies on in
 * the difference operator. Ordering for Sort compares the name lists instead, so entries that
 * order as equal can still be different substances.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Obrinex.Pdf.SubstanceOverview
{
    [DataContract]
    [Serializable]
    public class PdfSubstanceEntry
        : IComparable<PdfSubstanceEntry>
    {
        public PdfSubstanceEntry()
        {
            SubstanceId = string.Empty;
            ClassificationName = string.Empty;
            DefaultNames = new List<string>();
            LatinNames = new List<string>();
            NumberOfClassificationMembers = 0;
            IsMeasurable = false;
        }

        /// <summary>
        /// True for 0 or 1 classification members; only entries with two or more get a
        /// classification text in the PDF table.
        /// </summary>
        public bool IsSingleClassiification
        {
            get
            {
                return NumberOfClassificationMembers < 2;
            }
        }

        #region Clone

        /// <summary>
        /// Copies the name lists element by element, so later changes to the clone's lists leave
        /// this entry unchanged.
        /// </summary>
        public PdfSubstanceEntry Clone()
        {
            var clone = new PdfSubstanceEntry();

            clone.ClassificationName = ClassificationName;

            clone.DefaultNames = new List<string>();
            foreach (string name in DefaultNames)
            {
                clone.DefaultNames.Add(name);
            }
            
            clone.LatinNames = new List<string>();
            foreach (string latin_name in LatinNames)
            {
                clone.LatinNames.Add(latin_name);
            }
            
            clone.IsMeasurable = IsMeasurable;
            clone.NumberOfClassificationMembers = NumberOfClassificationMembers;
            clone.SubstanceId = SubstanceId;

            return clone;
        }
        #endregion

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

            var casted_object = obj as PdfSubstanceEntry;
            if (casted_object == null)
            {
                return false;
            }

            return SubstanceId == casted_object.SubstanceId;
        }

        public override int GetHashCode()
        {
            return SubstanceId.GetHashCode();
        }

        #endregion

        #region CompareTo

        /// <summary>
        /// Orders by default names element by element, then by their count, then the same way by
        /// Latin names. Example: ["Aloe", "Mint"] against ["Aloe"] has no differing element in the
        /// first one, so the counts decide, 2 - 1 = 1, and the shorter list sorts first. Identical
        /// names on both sides return 0 whatever the SubstanceId.
        /// </summary>
        public int CompareTo(PdfSubstanceEntry other)
        {
            int name_count = DefaultNames.Count;
            if (other.DefaultNames.Count < name_count)
            {
                name_count = other.DefaultNames.Count;
            }
            for (int i = 0; i < name_count; i++)
            {
                if (DefaultNames[i] != other.DefaultNames[i])
                {
                    return DefaultNames[i].CompareTo(other.DefaultNames[i]);
                }
            }

            if (DefaultNames.Count != other.DefaultNames.Count)
            {
                return DefaultNames.Count - other.DefaultNames.Count;
            }

            int latin_count = LatinNames.Count;
            if (other.LatinNames.Count < latin_count)
            {
                latin_count = other.LatinNames.Count;
            }
            for (int i = 0; i < latin_count; i++)
            {
                if (LatinNames[i] != other.LatinNames[i])
                {
                    return LatinNames[i].CompareTo(other.LatinNames[i]);
                }
            }

            return LatinNames.Count - other.LatinNames.Count;
        }

        #endregion

        [DataMember(Name = "SubstanceId")]
        public string SubstanceId
        {
            get; set;
        }

        [DataMember(Name = "ClassificationName")]
        public string ClassificationName
        {
            get; set;
        }

        /// <summary>
        /// Not serialized, so it is 0 after reading a file, and the substance then counts as a
        /// single classification.
        /// </summary>
        [IgnoreDataMember]
        public int NumberOfClassificationMembers
        {
            get; set;
        }

        [DataMember(Name = "DefaultNames")]
        public List<string> DefaultNames
        {
            get; set;
        }

        [DataMember(Name = "LatinNames")]
        public List<string> LatinNames
        {
            get; set;
        }

        /// <summary>
        /// Not serialized; only copied by Clone.
        /// </summary>
        [IgnoreDataMember]
        public bool IsMeasurable
        {
            get; set;
        }
    }
}
