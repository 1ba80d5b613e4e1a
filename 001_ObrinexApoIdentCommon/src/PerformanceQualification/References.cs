/*
 * Keeps a catalogue of reflectance reference sets and a master set. Each set holds seven single
 * sets keyed by short index, and the master set is built from certified reflectance files embedded
 * in the assembly. Sets are read from and written to XML with DataContractSerializer. Each file
 * carries a salted checksum over the text made by the nested ToString overrides, so Read rejects a
 * file whose content no longer matches. AllKnownRefIds maps each single-set long id to its owning
 * set id and is kept in step with ReferenceSets by InitMasterSet, AddNewReferenceSet,
 * RemoveReferenceSet and Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using Obrinex.Common.Checksum;
using Obrinex.Spectroscopy;
using Obrinex.Unix;


namespace Obrinex.ApoIdentCommon.PerformanceQualification
{
    [DataContract(Name = "References", Namespace = "http://www.obrinex.com/apoidentcommon/pqtool")]
    public class References : IExtensibleDataObject
    {
        /// <summary>
        /// Age limit in days checked by ReadDir against DateTime.Now minus each loaded set's
        /// AcquisitionDate.
        /// </summary>
        private const int REFERENCE_VALIDITY_PERIOD_DAYS = 548;
        private const string SALT = "kasd9452jf";
        private const BaseChecksum.HashType HASH_TYPE = default;

        /// <summary>
        /// The master set is kept apart from ReferenceSets under this id; the indexer and
        /// AllKnownSetIds add it back in.
        /// </summary>
        private const int MASTER_SET_ID = 0;
        /// <summary>
        /// Exactly this many embedded files must exist per certified index, and
        /// LoadCertifiedMasterReflectance divides their sum by it.
        /// </summary>
        private const int NUMBER_OF_MASTER_SETS = 5;
        private const int WaveLengthStart = 1000;
        private const int WaveLengthEnd = 1900;
        /// <summary>
        /// Inclusive range, so 1000..1900 gives 901 wavelengths.
        /// </summary>
        private const int WaveLengthCount = WaveLengthEnd - WaveLengthStart + 1;


        /// <summary>
        /// Loaded sets keyed by set id; the master set is never stored here, so ReadDir's age check
        /// does not see its DateTime.MinValue date.
        /// </summary>
        [DataMember(Order = 0)]
        private ReferenceSetDictionary ReferenceSets { get; set; } = new ReferenceSetDictionary();

        [DataMember(Order = 1)]
        public string HashValue { get; set; } = string.Empty;

        /// <summary>
        /// Not serialized, so Read rebuilds it after deserialization; Dictionary.Add throws on a
        /// repeated long id, which is how AddNewReferenceSet refuses a reused id.
        /// </summary>
        [IgnoreDataMember]
        public Dictionary<string, int> AllKnownRefIds { get; private set; } = new Dictionary<string, int>();


        public References()
        {
            // Every instance, even an empty one from ReadDir or Write, starts with the master set
            // and its ids in AllKnownRefIds.
            InitMasterSet();
        }


        /// <summary>
        /// ToString gives one line with each set id followed by that set's text, in enumeration
        /// order; this text is what GetHashValue hashes.
        /// </summary>
        private sealed class ReferenceSetDictionary : Dictionary<int, ReferenceSet>
        {
            public override string ToString()
            {
                var sb = new StringBuilder();

                foreach (var pair in this)
                {
                    sb.AppendLine(pair.Key.ToString());
                    sb.Append(pair.Value.ToString());
                }

                return sb.ToString();
            }
        }


        /// <summary>
        /// Builds the master set with id 0 and registers its seven long ids in AllKnownRefIds under
        /// set id 0. Because Add throws on duplicates, it may run only once per instance: once from
        /// the constructor, or once from Read on a deserialized object.
        /// </summary>
        private void InitMasterSet()
        {
            MasterSet = new ReferenceSet
            {
                Id               = MASTER_SET_ID,
                AcquisitionDate  = DateTime.MinValue
            };

            MasterSet.SingleSets[ReferenceSet.RB].Id       = "1335B-000";
            MasterSet.SingleSets[ReferenceSet.RB].ScannerId = "B000";

            // FindNearest(1650) returns a pair, and element [1] is used as the reflectance near
            // 1650 nm. RB and RX get no reflectance and keep the -1 default.
            double[] master_ref_1650 = LoadCertifiedMasterReflectance("1").FindNearest(1650);
            MasterSet.SingleSets[ReferenceSet.R1].Id         = "13351-000";
            MasterSet.SingleSets[ReferenceSet.R1].ScannerId   = "1000";
            MasterSet.SingleSets[ReferenceSet.R1].Reflectance = master_ref_1650[1];

            master_ref_1650 = LoadCertifiedMasterReflectance("2").FindNearest(1650);
            MasterSet.SingleSets[ReferenceSet.R2].Id         = "13352-000";
            MasterSet.SingleSets[ReferenceSet.R2].ScannerId   = "2000";
            MasterSet.SingleSets[ReferenceSet.R2].Reflectance = master_ref_1650[1];

            master_ref_1650 = LoadCertifiedMasterReflectance("5").FindNearest(1650);
            MasterSet.SingleSets[ReferenceSet.R5].Id         = "13355-000";
            MasterSet.SingleSets[ReferenceSet.R5].ScannerId   = "5000";
            MasterSet.SingleSets[ReferenceSet.R5].Reflectance = master_ref_1650[1];

            master_ref_1650 = LoadCertifiedMasterReflectance("8").FindNearest(1650);
            MasterSet.SingleSets[ReferenceSet.R8].Id        = "13358-000";
            MasterSet.SingleSets[ReferenceSet.R8].ScannerId = "8000";
            MasterSet.SingleSets[ReferenceSet.R8].Reflectance = master_ref_1650[1];

            master_ref_1650 = LoadCertifiedMasterReflectance("W").FindNearest(1650);
            MasterSet.SingleSets[ReferenceSet.RW].Id          = "1335W-000";
            MasterSet.SingleSets[ReferenceSet.RW].ScannerId   = "W000";
            MasterSet.SingleSets[ReferenceSet.RW].Reflectance = master_ref_1650[1];

            MasterSet.SingleSets[ReferenceSet.RX].Id        = "1335X-000";
            MasterSet.SingleSets[ReferenceSet.RX].ScannerId = "X000";

            // DataContractSerializer does not run constructors or field initializers, so on an
            // object from Read this dictionary is still null here.
            AllKnownRefIds ??= new Dictionary<string, int>();

            foreach (var set in MasterSet.SingleSets.Values)
            {
                AllKnownRefIds.Add(set.Id, 0);
            }
        }


        /// <summary>
        /// Builds a spectrum over 1000..1900 nm for one certified index. Each of the five embedded
        /// files is parsed from the line after the "nm;%R" header, percent values are scaled to
        /// fractions, and the per-file spectra are added together and divided by five.
        /// </summary>
        public static DataSet LoadCertifiedMasterReflectance(string index)
        {
            var master_reflectance_file_names = GetMasterResourcesNames(index);
            var culture = System.Globalization.CultureInfo.InvariantCulture;

            // Deferred sequence of doubles, reused both as the DataSet axis and for the wavelength
            // filter below.
            var wave_lengths  = Enumerable.Range(WaveLengthStart, WaveLengthCount).Select(i => (double)i);
            var ds = new DataSet(wave_lengths, 0);

            foreach (var file_name in master_reflectance_file_names)
            {
                // Names come from GetMasterResourcesNames, which has already checked that there
                // are exactly five of them.
                using var assembly_stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(file_name);
                using var stream_reader   = new StreamReader(assembly_stream, Encoding.UTF8);

                var values = new List<double>();
                var lines  = stream_reader.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                var data_section_reached = false;

                foreach (var line in lines)
                {
                    // Lines up to and including the header are skipped; only lines after it are
                    // parsed.
                    if (line.StartsWith("nm;%R", StringComparison.InvariantCulture))
                    {
                        data_section_reached = true;
                        continue;
                    }

                    if (!data_section_reached)
                    {
                        continue;
                    }

                    // fix wrong culture info
                    if (line.Contains(',') && ReferenceEquals(culture, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        // The switch happens at most once and lasts for the rest of the call,
                        // later files included. For example "1650;45,2" then parses as 45.2.
                        culture = new System.Globalization.CultureInfo("de-DE");
                    }

                    var columns = line.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    // A line with no ';' yields a single column, and columns[1] below then throws.
                    var wave_length = int.Parse(columns[0].Trim(), culture);

                    // Wavelengths outside 1000..1900 are dropped. Values are appended in file
                    // order, so the DataSet pairs them with wave_lengths by position only.
                    if (!wave_lengths.Contains(wave_length))
                    {
                        continue;
                    }

                    var value = double.Parse(columns[1].Trim(), culture);
                    // Percent to fraction: 45.2 becomes 0.452.
                    values.Add(value / 100.0);
                }

                // Accumulates with the DataSet + operator, starting from the spectrum built with
                // 0.
                ds = ds + new DataSet(wave_lengths, values);
            }

            ds /= NUMBER_OF_MASTER_SETS;

            return ds;
        }


        /// <summary>
        /// Maps an index to its long id, turns it into a resource-name fragment, and requires
        /// exactly five matching resources. For "1", "13351-000" becomes "._13351_000.".
        /// </summary>
        private static List<string> GetMasterResourcesNames(string index)
        {
            var resource_name = index switch
            {
                ReferenceSet.R1 => "13351-000",
                ReferenceSet.R2 => "13352-000",
                ReferenceSet.R5 => "13355-000",
                ReferenceSet.R8 => "13358-000",
                ReferenceSet.RW => "1335W-000",
                _              => string.Empty
            };

            // Resource names use '_' where the id has '-'. Any index outside the switch gives the
            // fragment "._.".
            resource_name = $"._{resource_name}.".Replace("-", "_");

            var master_reflectance_file_names = Assembly.GetExecutingAssembly().GetManifestResourceNames()
                                                        .Where(x => x.Contains(resource_name))
                                                        .ToList();

            if (master_reflectance_file_names.Count != NUMBER_OF_MASTER_SETS)
            {
                // The message turns the fragment back into the id: "._13351_000." is trimmed to
                // "13351_000", then becomes "13351-000".
                throw new Exception(string.Format(Catalog.GetString("Cannot find all master reference files for set ID {0}."), resource_name.Trim('.', '_').Replace("_", "-")));
            }

            return master_reflectance_file_names;
        }


        /// <summary>
        /// Requires CanBeAdded. It then registers each single-set long id against ref_set.Id and
        /// stores the set. A long id that is already known, including any master id, or a set id
        /// that is already taken makes Dictionary.Add throw.
        /// </summary>
        public void AddNewReferenceSet(ReferenceSet ref_set)
        {
            if (!ref_set.CanBeAdded)
            {
                throw new Exception(Catalog.GetString("Invalid reference set"));
            }

            foreach (var single_index in ref_set.SingleSets.Keys)
            {
                AllKnownRefIds.Add(ref_set[single_index].Id, ref_set.Id);
            }

            ReferenceSets.Add(ref_set.Id, ref_set);
        }


        /// <summary>
        /// Unknown ids are ignored, which lets ReplaceOrAddReferenceSet pass -1 without checking
        /// first.
        /// </summary>
        public void RemoveReferenceSet(int set_id)
        {
            if (!ReferenceSets.ContainsKey(set_id))
            {
                return;
            }

            var old_set = ReferenceSets[set_id];
            ReferenceSets.Remove(set_id);

            foreach (var index in old_set.SingleSets.Keys)
            {
                AllKnownRefIds.Remove(old_set.SingleSets[index].Id);
            }
        }


        /// <summary>
        /// Replacement happens only when GetOldSetId finds every long id of ref_set owned by one
        /// existing set. For example, if all seven ids map to set 7, set 7 is removed and then the
        /// new set is added. Otherwise nothing is removed, and the add throws if any id is already
        /// known.
        /// </summary>
        public void ReplaceOrAddReferenceSet(ReferenceSet ref_set)
        {
            var old_set_id = GetOldSetId(ref_set);

            RemoveReferenceSet(old_set_id);
            AddNewReferenceSet(ref_set);
        }


        /// <summary>
        /// Finds a set by its RW single-set long id and returns the first match in dictionary
        /// order, or -1. The master set is not searched.
        /// </summary>
        public int GetSetId(string long_id)
        {
            var id = -1;
            foreach (var reference_set in ReferenceSets.Where(reference_set => reference_set.Value.SingleSets[ReferenceSet.RW].Id == long_id))
            {
                id = reference_set.Key;
                break;
            }
            return id;
        }


        /// <summary>
        /// Returns the one set id that owns every long id of ref_set. It returns -1 as soon as an
        /// id is unknown or two ids map to different sets, and also when SingleSets is empty.
        /// </summary>
        public int GetOldSetId(ReferenceSet ref_set)
        {
            var old_id = -1;

            foreach (var single_index in ref_set.SingleSets.Keys)
            {
                if (!AllKnownRefIds.ContainsKey(ref_set[single_index].Id))
                {
                    return -1;
                }

                // The first id fixes the candidate, and each later id must match it.
                if (old_id == -1)
                {
                    old_id = AllKnownRefIds[ref_set[single_index].Id];
                }
                else if (old_id != AllKnownRefIds[ref_set[single_index].Id])
                {
                    return -1;
                }
            }

            return old_id;
        }


        public bool Contains(int set_id)
        {
            return ReferenceSets.ContainsKey(set_id);
        }


        /// <summary>
        /// Id 0 always returns MasterSet; any other unknown id returns null instead of throwing.
        /// </summary>
        public ReferenceSet this[int set_id]
        {
            get
            {
                if (set_id == 0)
                {
                    return MasterSet;
                }

                return !ReferenceSets.ContainsKey(set_id) ? null : ReferenceSets[set_id];
            }
        }


        #region Static Methods
        /// <summary>
        /// Clears HashValue on the passed object first, so the hash never covers a stored hash.
        /// This leaves the object's HashValue empty. The checksum is computed by StringChecksum
        /// over the ReferenceToString text with SALT. Any change to the ToString formats therefore
        /// makes existing files fail in Read.
        /// </summary>
        private static string GetHashValue(References references)
        {
            references.HashValue = string.Empty;

            var settings = new XmlWriterSettings
            {
                Indent                = true,
                IndentChars           = "\t",
                NewLineOnAttributes   = true,
                NewLineChars          = "\n"
            };

            using var ms = new MemoryStream();

            using (var xml_writer = XmlWriter.Create(ms, settings))
            {
                var data_cs = new DataContractSerializer(typeof(References));
                data_cs.WriteStartObject(xml_writer, references);
                // Declares the p prefix for the serialization Arrays namespace on the root
                // element, between the start tag and its content.
                xml_writer.WriteAttributeString("xmlns", "p", null, "http://schemas.microsoft.com/2003/10/Serialization/Arrays");
                data_cs.WriteObjectContent(xml_writer, references);
                data_cs.WriteEndObject(xml_writer);
                xml_writer.Flush();
            }

            return new StringChecksum(HASH_TYPE, references.ReferenceToString(), SALT, null, null, null).ComputeHash();
        }


        public bool IsSingleSetLongIdUnique(string long_id)
        {
            return !AllKnownRefIds.ContainsKey(long_id);
        }


        /// <summary>
        /// Merges every *.xml file in dir into a fresh instance. A failing file is logged to the
        /// console and skipped, but sets added from it before the failure stay. A null dir returns
        /// only the master set.
        /// </summary>
        public static References ReadDir(string dir)
        {
            var new_references = new References();

            if (dir == null)
            {
                return new_references;
            }

            foreach (var file in Directory.GetFiles(dir, "*.xml"))
            {
                try
                {
                    var new_ref_sets = Read(file);

                    foreach (var new_ref_set in new_ref_sets.ReferenceSets.Values)
                    {
                        if (new_references.ReferenceSets.ContainsKey(new_ref_set.Id))
                        {
                            // The exception is caught below, so a duplicate set id only drops the
                            // rest of that file.
                            throw new InvalidDataException(string.Format(Catalog.GetString("Cannot read reference data for Reference Set with ID {0}: ID already exists."), new_ref_set.Id));
                        }

                        new_references.AddNewReferenceSet(new_ref_set);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Cannot read references from file {0}: {1}", file, ex);
                }
            }

            // Not caught here, so one expired set fails the whole load. For example, an
            // AcquisitionDate 549 days before now exceeds 548.
            if (new_references.ReferenceSets.Values.Any(reference_set => (DateTime.Now - reference_set.AcquisitionDate) > TimeSpan.FromDays(REFERENCE_VALIDITY_PERIOD_DAYS)))
            {
                throw new TimeoutException(Catalog.GetString("The validity period of a reference set has been exceeded."));
            }

            return new_references;
        }


        /// <summary>
        /// Deserializes one file, compares its stored hash with a recomputed one, rebuilds the
        /// master set, and then registers the long ids of every loaded set. CanBeAdded is not
        /// checked here.
        /// </summary>
        public static References Read(string file)
        {
            using var stream = File.OpenRead(file);
            using var xml_reader = XmlDictionaryReader.CreateTextReader(stream, new XmlDictionaryReaderQuotas());
            var data_cs = new DataContractSerializer(typeof(References));

            var reference           = (References)data_cs.ReadObject(xml_reader, true);
            // Taken before GetHashValue, which clears HashValue on this same object.
            var stored_hash         = reference.HashValue;
            var computed_hash       = GetHashValue(reference);

            if (!string.Equals(stored_hash, computed_hash, StringComparison.Ordinal))
            {
                throw new InvalidDataException(string.Format(Catalog.GetString("Checksum of reference file {0} does not match its content."), file));
            }

            // MasterSet is not serialized, so it has to be rebuilt on the deserialized object.
            reference.InitMasterSet();

            foreach (var ref_id in reference.ReferenceSets.Keys)
            {
                foreach (var ss in reference.ReferenceSets[ref_id].SingleSets.Values)
                {
                    reference.AllKnownRefIds.Add(ss.Id, ref_id);
                }
            }

            return reference;
        }


        /// <summary>
        /// Writes only the set set_id into a new instance, so a file holds one set. That set must
        /// pass CanBeAdded and must not reuse any master long id, otherwise AddNewReferenceSet
        /// throws.
        /// </summary>
        public static void Write(References references, string file, int set_id)
        {
            var new_ref = new References();
            new_ref.AddNewReferenceSet(references[set_id]);

            var settings = new XmlWriterSettings
            {
                Indent              = true,
                IndentChars         = "\t",
                NewLineOnAttributes = true,
                NewLineChars        = "\n"
            };

            // The hash is computed before serializing so that the written HashValue matches the
            // content Read will check.
            new_ref.HashValue = GetHashValue(new_ref);

            using var xml_writer = XmlWriter.Create(file, settings);
            var data_cs = new DataContractSerializer(typeof(References));
            data_cs.WriteStartObject(xml_writer, new_ref);
            xml_writer.WriteAttributeString("xmlns", "p", null, "http://schemas.microsoft.com/2003/10/Serialization/Arrays");
            data_cs.WriteObjectContent(xml_writer, new_ref);
            data_cs.WriteEndObject(xml_writer);
        }


        private string ReferenceToString()
        {
            return ReferenceSets.ToString();
        }


        /// <summary>
        /// Returns the stored set ids plus MASTER_SET_ID in ascending order. For example keys {7,
        /// 3} give [0, 3, 7]. A stored set with id 0 would make 0 appear twice.
        /// </summary>
        public List<int> AllKnownSetIds
        {
            get
            {
                var key_list = ReferenceSets.Keys;
                var tmp_ids  = new List<int>(key_list.Count + 1);
                // SetCount sizes the list so the span can be filled directly. The count is keys
                // plus one for the master id written last.
                System.Runtime.InteropServices.CollectionsMarshal.SetCount(tmp_ids, key_list.Count + 1);
                var span     = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(tmp_ids);
                var i        = 0;
                foreach (var key in key_list)
                    span[i++] = key;
                span[i] = MASTER_SET_ID;
                tmp_ids.Sort();
                return tmp_ids;
            }
        }
        #endregion

        #region Private Members
        public ExtensionDataObject ExtensionData { get; set; }

        [IgnoreDataMember]
        public ReferenceSet MasterSet { get; private set; }
        #endregion
    }


    /// <summary>
    /// One reference set: an id, an acquisition date and seven single sets keyed by the index
    /// constants below. Completeness, format and uniqueness checks decide whether References
    /// accepts it.
    /// </summary>
    [DataContract(Name = "ReferenceSet", Namespace = "http://www.obrinex.com/apoidentcommon/pqtool")]
    public class ReferenceSet : IExtensibleDataObject
    {
        #region Reference Set Ids
        public const string RB = "B";
        public const string R1 = "1";
        public const string R2 = "2";
        public const string R5 = "5";
        public const string R8 = "8";
        public const string RW = "W";
        public const string RX = "X";
        public const string X1132_9 = "1132_9";
        public const string X1261_8 = "1261_8";
        public const string X1320_2 = "1320_2";
        public const string X1534_6 = "1534_6";
        public const string X1681_4 = "1681_4";
        public const string X1757_6 = "1757_6";
        public const string X1847_3 = "1847_3";
        #endregion


        /// <summary>
        /// Id -1 keeps CanBeAdded false until a real id is set. Deserialization skips this
        /// constructor, so SingleSets then comes from the XML.
        /// </summary>
        public ReferenceSet()
        {
            InitializeSets();
            Id              = -1;
            AcquisitionDate = DateTime.MinValue;
        }


        /// <summary>
        /// Replaces SingleSets with seven empty single sets keyed RB, R1, R2, R5, R8, RW and RX.
        /// </summary>
        public void InitializeSets()
        {
            SingleSets = new SingleSetDictionary();

            SingleSets.Add(RB, new SingleSet());
            SingleSets.Add(R1, new SingleSet());
            SingleSets.Add(R2, new SingleSet());
            SingleSets.Add(R5, new SingleSet());
            SingleSets.Add(R8, new SingleSet());
            SingleSets.Add(RW, new SingleSet());
            SingleSets.Add(RX, new SingleSet());
        }


        /// <summary>
        /// Returns null for an unknown key instead of throwing.
        /// </summary>
        public SingleSet this[string indexer]
        {
            get
            {
                if (!SingleSets.ContainsKey(indexer))
                {
                    return null;
                }

                return SingleSets[indexer];
            }
        }


        /// <summary>
        /// A single set is complete when Id and ScannerId are non-empty and, except for RB and RX,
        /// Reflectance is at least 0. The default of -1 counts as unset.
        /// </summary>
        private bool IsSingleSetComplete(string index)
        {
            var complete = true;

            if (string.IsNullOrEmpty(this[index].Id))
            {
                complete = false;
            }

            if (string.IsNullOrEmpty(this[index].ScannerId))
            {
                complete = false;
            }

            if (!index.Equals(RB) && !index.Equals(RX))
            {
                if (this[index].Reflectance < 0)
                {
                    complete = false;
                }
            }

            return complete;
        }


        /// <summary>
        /// The long id must be two digits, two digits from 01 to 53, the index, '-', and three
        /// digits. The scanner id must be the index plus three digits, and both must agree. For R5,
        /// "23125-042" and "5042" pass, because id[4..] is "5-042" and becomes "5042" once the dash
        /// is removed.
        /// </summary>
        private bool IsSingleSetValid(string index)
        {
            var id  = this[index].Id;
            var sid = this[index].ScannerId;

            var long_id_pattern = new System.Text.RegularExpressions.Regex("^(\\d\\d((0[1-9])|([1-4]\\d)|(5[0-3])))" + index + "-\\d{3}$");

            if (!long_id_pattern.Match(id ?? string.Empty).Success)
            {
                return false;
            }

            var scanner_id_pattern = new System.Text.RegularExpressions.Regex("^" + index + "\\d{3}$");

            if (!scanner_id_pattern.Match(sid ?? string.Empty).Success)
            {
                return false;
            }

            return id[4..].Replace("-", string.Empty) == sid;
        }


        /// <summary>
        /// Fails when another single set in this same set shares the Id or the ScannerId. Ids in
        /// other sets are checked through References.AllKnownRefIds instead.
        /// </summary>
        private bool IsSingleSetUniqueLocal(string index)
        {
            var id  = this[index].Id;
            var sid = this[index].ScannerId;

            foreach (var other_idx in SingleSets.Keys)
            {
                if (other_idx == index)
                {
                    continue;
                }

                if (this[other_idx].Id == id || this[other_idx].ScannerId == sid)
                {
                    return false;
                }
            }

            return true;
        }


        /// <summary>
        /// Lists the public properties that have DataMember, plus AcquisitionDate by name, one per
        /// line. The date uses invariant formatting so the text, and with it the hash, does not
        /// depend on the current culture.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();

            // GetProperties returns only public properties, so the private AcquisitionDateString
            // is left out, and ExtensionData has no DataMember.
            var printable_properties = GetType().GetProperties().Where(x => x.GetCustomAttributes(typeof(DataMemberAttribute), true).Length > 0 || x.Name == nameof(AcquisitionDate));
            foreach (var pi in printable_properties)
            {
                if (pi.PropertyType == AcquisitionDate.GetType() && pi.Name == nameof(AcquisitionDate))
                {
                    sb.AppendLine(((DateTime)pi.GetValue(this)).ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo));
                }
                else
                {
                    sb.AppendLine(pi.GetValue(this).ToString());
                }
            }

            return sb.ToString();
        }


        /// <summary>
        /// Checks completeness and format only and stops at the first failing single set. Unlike
        /// CanBeAdded, it ignores uniqueness and the set id.
        /// </summary>
        public bool SetsValidAndComplete
        {
            get
            {
                foreach (var single_index in SingleSets.Keys)
                {
                    if (!IsSingleSetComplete(single_index))
                    {
                        return false;
                    }

                    if (!IsSingleSetValid(single_index))
                    {
                        return false;
                    }
                }

                return true;
            }
        }


        /// <summary>
        /// Every single set must be complete, well formed and locally unique, and the set id must
        /// not be negative.
        /// </summary>
        public bool CanBeAdded
        {
            get
            {
                return SingleSets.Keys.All(
                    index =>
                    IsSingleSetComplete(index)
                    && IsSingleSetValid(index)
                    && IsSingleSetUniqueLocal(index)
                    && !(Id < 0));
            }
        }


        /// <summary>
        /// Returns log10(RW / R) in the order W, 8, 5, 2, 1. Element 0 is log10(1) = 0 for any
        /// positive RW. For example RW 0.99 and R1 0.099 give 1 in element 4.
        /// </summary>
        public double[] AbsorbanceValues
        {
            get
            {
                var absorbanceValues = new double[5];

                var refW = this[ReferenceSet.RW].Reflectance;

                absorbanceValues[0] = Math.Log10(refW / this[RW].Reflectance);
                absorbanceValues[1] = Math.Log10(refW / this[R8].Reflectance);
                absorbanceValues[2] = Math.Log10(refW / this[R5].Reflectance);
                absorbanceValues[3] = Math.Log10(refW / this[R2].Reflectance);
                absorbanceValues[4] = Math.Log10(refW / this[R1].Reflectance);

                return absorbanceValues;
            }
        }


        /// <summary>
        /// Returns 1 minus reflectance in the order W, 8, 5, 2, 1. For example 0.452 gives 0.548.
        /// </summary>
        public double[] AbsorptionValues
        {
            get
            {
                return new[]
                {
                    1.0 - this[RW].Reflectance,
                    1.0 - this[R8].Reflectance,
                    1.0 - this[R5].Reflectance,
                    1.0 - this[R2].Reflectance,
                    1.0 - this[R1].Reflectance
                };
            }
        }


        /// <summary>
        /// Raw reflectances in the same W, 8, 5, 2, 1 order as the absorbance and absorption
        /// arrays.
        /// </summary>
        public double[] ReflectanceValues
        {
            get
            {
                return new[]
                {
                    this[RW].Reflectance,
                    this[R8].Reflectance,
                    this[R5].Reflectance,
                    this[R2].Reflectance,
                    this[R1].Reflectance
                };
            }
        }


        #region Private Members
        public ExtensionDataObject ExtensionData { get; set; }

        [DataMember(Order = 0)]
        public int Id { get; set; }

        [IgnoreDataMember]
        public DateTime AcquisitionDate { get; set; }

        /// <summary>
        /// Serialized under the element name "AcquistionDate"; changing Name changes the XML
        /// element that is expected when reading.
        /// </summary>
        [DataMember(Order = 1, Name = "AcquistionDate")]
        private string AcquisitionDateString
        {
            get { return AcquisitionDate.ToString("o"); }
            // The "o" round-trip format with RoundtripKind keeps the DateTimeKind across a write
            // and a later read.
            set { AcquisitionDate = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.RoundtripKind); }
        }


        /// <summary>
        /// Private setter; only InitializeSets or the serializer replaces the dictionary.
        /// </summary>
        [DataMember(Order = 2)]
        public SingleSetDictionary SingleSets { get; private set; }
        #endregion
        #region Single Set
        /// <summary>
        /// Single set of a reference set.
        /// </summary>
        [DataContract(Name = "SingleSet", Namespace = "http://www.obrinex.com/apoidentcommon/pqtool")]
        public class SingleSet : IExtensibleDataObject
        {
            public ExtensionDataObject ExtensionData { get; set; }

            /// <summary>
            /// Long reference id
            /// </summary>
            [DataMember(Order = 0)]
            public string Id { get; set; } = string.Empty;

            /// <summary>
            /// Scanner ID
            /// </summary>
            [DataMember(Order = 1)]
            public string ScannerId { get; set; } = string.Empty;

            /// <summary>
            /// Contains information about the corresponding certificate
            /// </summary>
            [DataMember(Order = 3)]
            public CertificateInfo CertificateInfo { get; set; }

            [IgnoreDataMember]
            public bool IdIsInvariant { get; set; }

            /// <summary>
            /// The reflectance of this reference.
            /// </summary>
            [DataMember(Order = 2)]
            public double Reflectance { get; set; } = -1.0;

            /// <summary>
            /// Writes each non-null DataMember property on its own line, so a null CertificateInfo
            /// is skipped. Reflectance is rounded to 15 digits and formatted as en-US so its text,
            /// and the hash built from it, uses '.' regardless of the current culture.
            /// </summary>
            public override string ToString()
            {
                var sb = new StringBuilder();

                var printable_properties = GetType().GetProperties().Where(x => x.GetCustomAttributes(typeof(DataMemberAttribute), true).Length > 0);
                foreach (var pi in printable_properties)
                {
                    if (pi.GetValue(this) != null)
                    {
                        if (pi.PropertyType == Reflectance.GetType() && pi.Name == nameof(Reflectance))
                        {
                            sb.AppendLine(Math.Round((double)pi.GetValue(this), 15).ToString(new System.Globalization.CultureInfo("en-US")));
                        }
                        else
                        {
                            sb.AppendLine(pi.GetValue(this).ToString());
                        }
                    }
                }

                return sb.ToString();
            }
        }


        /// <summary>
        /// ToString writes each index key on its own line followed by that single set's text, in
        /// enumeration order, as part of the hashed text.
        /// </summary>
        public class SingleSetDictionary : Dictionary<string, SingleSet>
        {
            public override string ToString()
            {
                var sb = new StringBuilder();

                foreach (var pair in this)
                {
                    sb.AppendLine(pair.Key.ToString());
                    sb.Append(pair.Value.ToString());
                }

                return sb.ToString();
            }
        }
        #endregion
    }
}
