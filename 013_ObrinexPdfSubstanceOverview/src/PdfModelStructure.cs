/*
 * Holds the whole data model behind one overview PDF: the model classes with their substances, a
 * version string and two display settings. It can be written to and read from XML with
 * DataContractSerializer and sorted into a stable order. It can also be subtracted from another
 * structure to find substances present in the first but not the second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace Obrinex.Pdf.SubstanceOverview
{
    [DataContract]
    [Serializable]
    public class PdfModelStructure
    {
        public PdfModelStructure()
        {
            ModelClasses = new List<PdfModelClassEntry>();
            ShowClassificationColumn = true;
            ListOfContentsHeader = string.Empty;
            Version = string.Empty;
        }

        #region Compare, Read, Write

        /// <summary>
        /// Sorts the classes by name, then each substance's default and Latin names, and only then
        /// the substances; substance ordering compares the already sorted name lists, so the inner
        /// sorts must come first.
        /// </summary>
        public void Sort()
        {
            ModelClasses.Sort();
            foreach (PdfModelClassEntry model_class in ModelClasses)
            {
                foreach (PdfSubstanceEntry substance in model_class.Substances)
                {
                    substance.DefaultNames.Sort();
                    substance.LatinNames.Sort();
                }
                model_class.Substances.Sort();
            }
        }

        /// <summary>
        /// Returns what a has and b lacks. Classes missing from b are copied whole. For classes in
        /// both, only substances whose SubstanceId is absent from b's class are copied, into a
        /// clone of the class made without substances. Example: a has class K with ids 1, 2, 3 and
        /// b has K with 1 and 3, so the result holds K with substance 2 only. Both operands are
        /// sorted in place; null is returned when either is null or empty.
        /// </summary>
        public static PdfModelStructure operator - (PdfModelStructure a, PdfModelStructure b)
        {
            if (a == null || b == null)
            {
                return null;
            }

            if (a.IsEmpty || b.IsEmpty)
            {
                return null;
            }

            a.Sort();
            b.Sort();

            PdfModelStructure difference = new PdfModelStructure();

            foreach (PdfModelClassEntry a_class_entry in a.ModelClasses)
            {
                if (!b.ModelClasses.Contains(a_class_entry))
                {
                    difference.ModelClasses.Add(a_class_entry.Clone(true));
                }
                else
                {
                    // Cannot be null here, because Contains has just matched a class of the same
                    // name.
                    var b_class_entry = b.ModelClasses.Find(x => x.ModelClassName == a_class_entry.ModelClassName);
                    foreach (PdfSubstanceEntry a_substance in a_class_entry.Substances)
                    {
                        if (!b_class_entry.Substances.Contains(a_substance))
                        {
                            var difference_class_entry = difference.ModelClasses.Find(x => x.ModelClassName == a_class_entry.ModelClassName);
                            if (difference_class_entry == null)
                            {
                                difference_class_entry = a_class_entry.Clone(false);
                                difference.ModelClasses.Add(difference_class_entry);
                            }
                            difference_class_entry.Substances.Add(a_substance.Clone());
                        }
                    }
                }
            }
            return difference;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file of that name.
        /// </summary>
        public static void Write(PdfModelStructure model_structure, string file_name)
        {
            using (Stream stream = new FileStream(file_name, FileMode.Create))
            {
                var ser = new DataContractSerializer(typeof(PdfModelStructure));
                ser.WriteObject(stream, model_structure);
            }
        }

        /// <summary>
        /// DataContractSerializer does not run the constructor, so the IgnoreDataMember properties
        /// come back as false and null, not the constructor's defaults, until set. A null result is
        /// turned into an exception.
        /// </summary>
        public static PdfModelStructure Read(string file_name)
        {
            using (Stream stream = new FileStream(file_name, FileMode.Open))
            {
                using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas()))
                {
                    var ser = new DataContractSerializer(typeof(PdfModelStructure));
                    var deserialized = (PdfModelStructure)ser.ReadObject(reader, true);
                    if (deserialized == null)
                    {
                        throw new Exception("Cannot deserialize model.");
                    }
                    return deserialized;
                }
            }
        }

        #endregion

        /// <summary>
        /// True when there are no classes, whatever Version holds; both Run and the difference
        /// operator treat this as nothing to show.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return ModelClasses.Count == 0;
            }
        }

        [DataMember(Name = "ModelClasses")]
        public List<PdfModelClassEntry> ModelClasses
        {
            get; set;
        }

        [DataMember(Name = "Version")]
        public string Version
        {
            get; set;
        }

        [IgnoreDataMember]
        public bool ShowClassificationColumn
        {
            get; set;
        }

        [IgnoreDataMember]
        public string ListOfContentsHeader
        {
            get; set;
        }
    }
}
