/*
 * Keeps one user-defined identification model in memory and persists it through the inherited
 * writer, overriding its Write and Read hooks. Read first tries the versioned serialized format.
 * If that fails, it falls back to a legacy XML layout and rewrites that file in the current
 * format, and it ends with an empty model if both fail. A string hash over substance visibility,
 * user-defined classification ids and the file path is taken after each load, clear and write.
 * HasPendingData compares against that hash to tell whether a save is needed. LoadExtension,
 * SaveExtension and Add decide when to adopt a loaded model or write the current one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.AnalysisModule.Identification;
using Obrinex.Common.IO;


namespace Obrinex.ApoIdentCommon.ApoConfig.Cache
{
    public class ModelExtension : SecureFileWriter
    {
        /// <summary>
        /// Passes 5 to the base writer, the same value the file-name constructor uses as its
        /// default repeats.
        /// </summary>
        public ModelExtension() : base(5)
        {
            
        }

        public ModelExtension(string file_name, int repeats = 5) : base(file_name, repeats, 50)
        {
            
        }

        /// <summary>
        /// Resets to a fresh model set up the same way as the end of Read: user-defined database
        /// info, resolver initialised, and a new hash baseline.
        /// </summary>
        public override void Clear()
        {
            ModelClass = new IdentModelClass();
            ModelClass.DatabaseInfo = IdentModelClass.GetUserDefinedDatabaseInfo();
            ModelClass.InitResolver();
            OldHashCode = GetModelClassHashCode();
        }


        /// <summary>
        /// Loads file_name into a temporary instance and then decides what to keep. If the
        /// directory did not change, the loaded model replaces the current one even when it is
        /// empty. If it did change, a file with data wins; otherwise the current model is written
        /// to file_name, so moving to an empty location carries the existing model across.
        /// </summary>
        public void LoadExtension(string file_name, bool directory_changed)
        {
            ModelExtension result = new ModelExtension(file_name);

            if (!directory_changed)
            {
                ModelClass = result.ModelClass;
                OldHashCode = result.OldHashCode;
                return;
            }

            if (result.FoundData)
            {
                ModelClass = result.ModelClass;
                OldHashCode = result.OldHashCode;
                return;
            }

            WriteSafe(file_name);
        }

        public void SaveExtension(string file_path)
        {
            WriteSafe(file_path);
        }

        /// <summary>
        /// Adopts model_class only when it is non-null, the current model has no classifications
        /// yet and its database is the user database. Any other case returns without changing
        /// anything.
        /// </summary>
        public void Add(IdentModelClass model_class, string file_path)
        {
            if (model_class == null)
            {
                return;
            }

            if (ModelClass.Classifications.Count > 0)
            {
                return;
            }

            if (model_class.DatabaseInfo.DatabaseType != Obrinex.AnalysisModule.Authentication.AccessDatabaseType.UserDatabase)
            {
                return;
            }

            ModelClass = model_class;
            try
            {
                // A failed save is only logged to the console, and ModelClass stays replaced, so
                // the change can still show up through HasPendingData.
                SaveExtension(file_path);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot save model extensions: {0}", e);
            }
        }


        /// <summary>
        /// Serializes the model wrapped with its version, then resets the hash baseline so
        /// HasPendingData turns false once the file exists.
        /// </summary>
        protected override void Write(string file_name)
        {
            DataSerializer.Write(new UserDefinedIdentModelClass(ModelClass), file_name);
            OldHashCode = GetModelClassHashCode();
        }

        protected override void Read(string file_name)
        {
            try
            {
                var data = Obrinex.Common.IO.DataSerializer.Read<UserDefinedIdentModelClass>(file_name);
                // Any other version is turned into an exception so it takes the same legacy path
                // as an unreadable file.
                if (data.Version != CURRENT_VALID_VERSION)
                    throw new Exception("Incompatible version of IdentModelClass");
                ModelClass = data.ModelClass;
            }
            catch (Exception)
            {
                try
                {
                    // A legacy file that parses is rewritten in the current format at once; if
                    // that write fails, the parsed model is still kept.
                    ModelClass = GetLegacyModelClass(file_name);
                    try
                    {
                        WriteSafe(file_name);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Cannot rewrite model extensions: {0}", e);
                    }
                }
                catch (Exception)
                {
                    // Any failure in legacy parsing, such as a missing element or an unknown enum
                    // name, ends in an empty model instead of an exception.
                    ModelClass = new IdentModelClass();
                }
            }

            // Runs for every outcome: whatever DatabaseInfo came from the file is replaced by the
            // user-defined one before the resolver is initialised.
            ModelClass.DatabaseInfo = IdentModelClass.GetUserDefinedDatabaseInfo();
            ModelClass.InitResolver();
            OldHashCode = GetModelClassHashCode();
        }

        /// <summary>
        /// Appends each substance's IsVisible text, then the classification Id only if it is
        /// user-defined, and finally the file path, then hashes the string. For example, one
        /// user-defined classification "A" with a visible and a hidden substance and the path
        /// "m.xml" gives "TrueFalseAm.xml". Names and other fields are not included, so changing
        /// only them leaves the hash unchanged.
        /// </summary>
        private int GetModelClassHashCode()
        {
            if (ModelClass == null)
            {
                return (string.Empty.GetHashCode());
            }

            StringBuilder sb = new StringBuilder();
            foreach (var c in ModelClass.Classifications)
            {
                foreach (var s in c.Substances)
                {
                    sb.Append(s.IsVisible.ToString());
                }

                if (!c.IsUserDefined)
                    continue;

                sb.Append(c.Id);
            }

            sb.Append(FilePath);

            return sb.ToString().GetHashCode();
        }

        /// <summary>
        /// True only when at least one classification exists and either the hash moved since the
        /// last load, clear or write, or the file is gone. An empty model is never pending.
        /// </summary>
        public override bool HasPendingData
        {
            get
            {
                return ModelClass.Classifications.Count > 0 && (OldHashCode != GetModelClassHashCode() || !File.Exists(FilePath));
            }
        }

        /// <summary>
        /// Baseline kept only in memory; it is not serialized.
        /// </summary>
        private int OldHashCode { get; set; }

        /// <summary>
        /// Sets LegacyXmlDocument, which ReadLegacy and CreateClassifications read, so it has to be
        /// loaded before they run.
        /// </summary>
        private IdentModelClass GetLegacyModelClass(string file)
        {
            LegacyXmlDocument = new XmlDocument();
            LegacyXmlDocument.Load(file);
            IdentModelClass result = ReadLegacy();
            return result;
        }

        private IdentModelClass ReadLegacy()
        {
            // The root must exist and have exactly one direct child named Name; Single throws on
            // none or several.
            XmlNode name_node = (LegacyXmlDocument.DocumentElement ?? throw MalFormedDataException).ChildNodes.Cast<XmlNode>().Single(x => x.Name == "Name");

            IdentModelClass user_model_class = new IdentModelClass
            {
                Id = "NO_ID",
                Name = name_node.InnerText,
                SubstanceType = Obrinex.Spectroscopy.Method.SubstanceType.Other,
                HasValidationDocument = false,
                DefaultSupplierName = string.Empty,
                AccessDefinitionName = string.Empty,
            };

            CreateClassifications(user_model_class);

            return user_model_class;
        }

        private void CreateClassifications(IdentModelClass model_class)
        {
            // GetElementsByTagName searches the whole document, so IdentClassification elements at
            // any depth are collected, in document order.
            foreach (XmlNode classification_node in LegacyXmlDocument.GetElementsByTagName("IdentClassification"))
            {
                IdentClassification classification = new IdentClassification();

                List<XmlNode> child_nodes = classification_node.ChildNodes.Cast<XmlNode>().ToList();

                classification.Id = child_nodes.Single(i => i.Name == "Id").InnerText;
                classification.Name = child_nodes.Single(i => i.Name == "Name").InnerText;
                classification.ClassificationType = (ClassificationType)Enum.Parse(typeof(ClassificationType), child_nodes.Single(i => i.Name == "ClassificationType").InnerText);

                CreateSubstances(classification, classification_node);

                model_class.Classifications.Add(classification);
            }
        }

        private void CreateSubstances(IdentClassification classification, XmlNode classification_node)
        {
            // A missing Substances element makes the indexer return null, and the loop then
            // throws.
            foreach (XmlNode node in classification_node["Substances"].ChildNodes)
            {
                // Id, both primary names, IsVisible and BAKMarking are required and raise
                // MalFormedDataException when absent; bool.Parse accepts True or False in any
                // letter case.
                IdentSubstance substance = new IdentSubstance
                {
                    Id = node["Id"]?.InnerText ?? throw MalFormedDataException,
                    PrimaryDefaultName = node["PrimaryDefaultName"]?.InnerText ?? throw MalFormedDataException,
                    PrimaryLatinName = node["PrimaryLatinName"]?.InnerText ?? throw MalFormedDataException,
                    AdditionalSubstanceInfo = string.Empty,
                    PdfLinkAdditionalTest = string.Empty,
                    CanInsert = false,
                    IsVisible = bool.Parse(node["IsVisible"]?.InnerText ?? throw MalFormedDataException),
                    OtherDefaultNames = GetNames(node["OtherDefaultNames"]),
                    OtherLatinNames = GetNames(node["OtherLatinNames"]),

                    BAKMarking =
                        (BAKMarkingState)Enum.Parse(typeof(BAKMarkingState),
                            node["BAKMarking"]?.InnerText ?? throw MalFormedDataException)
                };

                classification.Substances.Add(substance);
            }
        }

        /// <summary>
        /// Returns the inner text of every child in order. The node must not be null, so both
        /// name-list elements are effectively required.
        /// </summary>
        private List<string> GetNames(XmlNode node)
        {
            var result = new List<string>();

            foreach (XmlNode names in node.ChildNodes)
            {
                result.Add(names.InnerText);
            }

            return result;
        }


        public IdentModelClass ModelClass { get; private set; } = new IdentModelClass();


        /// <summary>
        /// Builds a new exception on each access, so every throw gets its own instance.
        /// </summary>
        private Exception MalFormedDataException
        {
            get
            {
                return new Exception("Model extensions file has malformed data.");
            }
        }

        private XmlDocument LegacyXmlDocument { get; set; }

        /// <summary>
        /// Must equal the default Version set in UserDefinedIdentModelClass. Otherwise every file
        /// this class writes would fail the check in Read and be parsed as legacy XML.
        /// </summary>
        private static readonly Version CURRENT_VALID_VERSION = new Version(2, 0);
    }
}
