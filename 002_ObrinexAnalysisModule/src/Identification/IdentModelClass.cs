using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Obrinex.AnalysisModule.Authentication;
using Obrinex.AnalysisModule.PlsStructure;
using Obrinex.Spectroscopy.Method;

namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// A model class of the analysis servers (or the user's own substances): its classifications
    /// with their substances, where it comes from and which documents go with it. After loading or
    /// changing the classifications, <see cref="InitResolver"/> links substances to their
    /// classification and model class and indexes them by id and name.
    /// </summary>
    [DataContract]
    public class IdentModelClass : AnalysisModelClass
    {
        [DataMember]
        public SubstanceType SubstanceType { get; set; }

        [DataMember]
        public bool HasValidationDocument { get; set; }

        [DataMember]
        public bool HasAdditionalTestDocument { get; set; }

        [DataMember]
        public string DefaultSupplierName { get; set; } = string.Empty;

        [DataMember]
        public string AccessDefinitionName { get; set; } = string.Empty;

        [DataMember]
        public List<IdentClassification> Classifications { get; set; } = new List<IdentClassification>();

        public AccessDatabaseInfo DatabaseInfo { get; set; } = new AccessDatabaseInfo();

        /// <summary>
        /// The quantifier application, for model classes converted from a quantifier model.
        /// </summary>
        public PlsnApplication PlsnApplication { get; set; }

        public static AccessDatabaseInfo GetUserDefinedDatabaseInfo()
        {
            return new AccessDatabaseInfo
            {
                DatabaseType = AccessDatabaseType.UserDatabase,
                AnyalysisType = AnalysisType.Identification
            };
        }

        public void InitResolver()
        {
            substances_by_id = new Dictionary<string, IdentSubstance>();
            substances_by_name = new Dictionary<string, IdentSubstance>();

            foreach (IdentClassification classification in Classifications)
            {
                foreach (IdentSubstance substance in classification.Substances)
                {
                    substance.Classification = classification;
                    substance.ModelClass = this;

                    substances_by_id.TryAdd(substance.Id, substance);
                    foreach (string name in substance.AllSubstanceNames)
                    {
                        substances_by_name.TryAdd(name, substance);
                    }
                }
            }
        }

        public List<IdentSubstance> GetAllSubstances()
        {
            return Classifications.SelectMany(c => c.Substances).ToList();
        }

        /// <summary>
        /// The substance that has this name among its names, or null.
        /// </summary>
        public IdentSubstance GetSubstanceBySubstanceName(string substance_name)
        {
            if (substances_by_name == null)
            {
                InitResolver();
            }

            return substance_name != null && substances_by_name.TryGetValue(substance_name, out IdentSubstance substance) ? substance : null;
        }

        public IdentSubstance GetSubstanceBySubstanceId(string substance_id)
        {
            if (substances_by_id == null)
            {
                InitResolver();
            }

            return substance_id != null && substances_by_id.TryGetValue(substance_id, out IdentSubstance substance) ? substance : null;
        }

        /// <summary>
        /// Rates every substance's names against <paramref name="reference_substance_name"/>.
        /// </summary>
        public void CalcFuzzy(string reference_substance_name)
        {
            foreach (IdentSubstance substance in GetAllSubstances())
            {
                substance.FindFuzzyParameters(reference_substance_name);
            }
        }

        /// <summary>
        /// A deep copy with the same database info and application, resolved.
        /// </summary>
        public IdentModelClass Clone()
        {
            var serializer = new DataContractSerializer(typeof(IdentModelClass));
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, this);
            stream.Position = 0;

            var clone = (IdentModelClass)serializer.ReadObject(stream);
            clone.DatabaseInfo = new AccessDatabaseInfo { DatabaseType = DatabaseInfo.DatabaseType, AnyalysisType = DatabaseInfo.AnyalysisType };
            clone.PlsnApplication = PlsnApplication;
            clone.InitResolver();
            return clone;
        }

        private Dictionary<string, IdentSubstance> substances_by_id;
        private Dictionary<string, IdentSubstance> substances_by_name;
    }
}
