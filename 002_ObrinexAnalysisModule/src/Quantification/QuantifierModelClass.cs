using System.Collections.Generic;
using Obrinex.AnalysisModule.Authentication;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.PlsStructure;

namespace Obrinex.AnalysisModule.Quantification
{
    /// <summary>
    /// A model class of the quantifier module: one PLSN application, which quantifies one
    /// substance.
    /// </summary>
    public class QuantifierModelClass : AnalysisModelClass
    {
        public QuantifierModelClass(PlsnApplication application)
        {
            Application = application;
            Id = application.ApplicationId;
            Name = application.ApplicationName;
        }

        public PlsnApplication Application { get; }

        /// <summary>
        /// The application as a factory quantification model class with one measurable
        /// classification holding its one substance; class, classification and substance take the
        /// application id. The application goes along for quantifying.
        /// </summary>
        public IdentModelClass ConvertToIdentModelClass()
        {
            var substance = new IdentSubstance
            {
                Id = Application.ApplicationId,
                PrimaryDefaultName = Application.SubstanceName,
                PrimaryLatinName = Application.LatinName,
                IsVisible = true
            };

            var classification = new IdentClassification
            {
                Id = Application.ApplicationId,
                Name = Application.ApplicationName,
                ClassificationType = ClassificationType.Identified,
                Substances = new List<IdentSubstance> { substance }
            };

            var model_class = new IdentModelClass
            {
                Id = Id,
                Name = Name,
                AccessDefinitionName = Application.AccessDefName,
                SubstanceType = Application.SubstanceType,
                HasValidationDocument = Application.HasValidationDocument,
                HasAdditionalTestDocument = Application.HasAdditionalTestDocument,
                Classifications = new List<IdentClassification> { classification },
                DatabaseInfo = new AccessDatabaseInfo
                {
                    DatabaseType = AccessDatabaseType.FactoryDatabase,
                    AnyalysisType = AnalysisType.Quantification
                },
                PlsnApplication = Application
            };

            model_class.InitResolver();
            return model_class;
        }
    }
}
