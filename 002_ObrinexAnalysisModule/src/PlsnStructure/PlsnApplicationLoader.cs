/*
 * Loads one application folder. The constructor reads application_description.xml into Description
 * and logs the application's name. Then, if the description asks for them, it builds the paths of
 * the validation PDF and the additional test PDF in the validation_doc subfolder. Both path
 * methods rely on Description and ValidationDirPath being set first, and a flagged document that
 * is missing makes the constructor throw.
 */
using Obrinex.AnalysisModule.PlsStructure;
using Obrinex.Common.IO;
using Obrinex.Common.LogWriter;
using Obrinex.Unix;
using System;
using System.IO;

namespace Obrinex.AnalysisModule.PlsnStructure
{
    public class PlsnApplicationLoader
    {
        #region Constructors

        public PlsnApplicationLoader(string application_dir)
        {
            ApplicationDirPath = application_dir;
            ValidationDirPath = Path.Combine(application_dir, "validation_doc");
            var application_description_path = Path.Combine(ApplicationDirPath, "application_description.xml");
            // This must come before the two path methods, which read the flags and the application
            // name from Description.
            Description = PlsnApplication.Read(application_description_path);
            LogWriter.AddEntry(LogType.INFO, "Opening application " + Description.ApplicationName);
            AddValidationFilePath();
            AddAdditionalTestFilePath();
        }
        
        #endregion Constructors

        #region Methods

        private void AddValidationFilePath()
        {
            if (!Description.HasValidationDocument) return;

            LogWriter.AddEntry(LogType.INFO, "Look for validation document.");
            // The file name is the converted application name plus "_validation.pdf", placed in
            // validation_doc. When the flag is false the method returns early and
            // ValidationFilePath stays null.
            ValidationFilePath = FileIOHelper.ConvertToValidFilename(Description.ApplicationName);
            ValidationFilePath += "_validation.pdf";
            ValidationFilePath = Path.Combine(ValidationDirPath, ValidationFilePath);
            if (!File.Exists(ValidationFilePath))
                throw new Exception(
                    string.Format(
                        Catalog.GetString("Application '{0}' doesn't have a validation file {1}."),
                        Description.ApplicationName, ValidationFilePath));
        }

        private void AddAdditionalTestFilePath()
        {
            if (!Description.HasAdditionalTestDocument) return;

            LogWriter.AddEntry(LogType.INFO, "Look for additional test document.");
            // This uses the same scheme as the validation document, with the
            // "_additional_test.pdf" suffix. AdditionalTestFilePath stays null when the flag is
            // false.
            AdditionalTestFilePath = FileIOHelper.ConvertToValidFilename(Description.ApplicationName);
            AdditionalTestFilePath += "_additional_test.pdf";
            AdditionalTestFilePath = Path.Combine(ValidationDirPath, AdditionalTestFilePath);
            if (!File.Exists(AdditionalTestFilePath))
                throw new Exception(
                    string.Format(
                        Catalog.GetString("Application '{0}' doesn't have a additional test file {1}."),
                        Description.ApplicationName, AdditionalTestFilePath));
        }

        #endregion Methods

        #region Properties

        public PlsnApplication Description { get; private set; }

        private string ApplicationDirPath { get; set; }

        private string ValidationDirPath { get; set; }

        public string AdditionalTestFilePath { get; private set; }

        public string ValidationFilePath { get; private set; }

        #endregion Properties
    }
}
