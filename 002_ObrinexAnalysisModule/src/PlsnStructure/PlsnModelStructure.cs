/*
 * Finds all application folders below a root directory and keeps one loader per folder, together
 * with the shared release information. The constructor loads everything at once, so a missing
 * description, release file or flagged document ends construction with an exception.
 * CheckDataConsistency is static and does not use the loaded instance: it runs four checks over a
 * list of application descriptions, collects every message, logs them, and throws once if any were
 * found. GetApplicationBy lets callers pick a loaded application by its name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Linq;
using Obrinex.AnalysisModule.PlsStructure;
using Obrinex.Common.IO;
using Obrinex.Common.LogWriter;
using Obrinex.Unix;

namespace Obrinex.AnalysisModule.PlsnStructure{
    /// <summary>
    /// Implementation of a MVC structure model with only one view. 
    /// Requirements: dynamic GUI create for all possible application
    /// Structure:
    /// One folder for all model definitions
    /// One folder for one model
    /// One folder for one application
    /// One folder for the validation documents of the model
    /// </summary>
    public class PlsnModelStructure
    {
        #region Constructors

        public PlsnModelStructure(string application_dir_path)
        {
          // Applications is already an empty list here, because property initializers run before
          // the constructor body.
          LoadApplications(application_dir_path);

        }
        #endregion Constructors
        #region Methods
        private void LoadApplications(string applications_dir_path)
        {
            /// every application is defined in a dir ending on _application
            /// Every application dir has a application_description.xml file as root description of the application
            /// One global_application_info.xml file in the root describes the version info of the analysis module
            var application_dirs = Directory.GetDirectories(applications_dir_path, "*_application", SearchOption.TopDirectoryOnly);
            // This is checked before the release file is read, so a root without application
            // folders reports this message rather than a file error.
            if (application_dirs.Length == 0)
                throw new Exception(
                    string.Format(
                        Catalog.GetString("Could not find any application in {0}"),
                        applications_dir_path));
            var global_info_path = Path.Combine(applications_dir_path, "global_application_info.xml");
            // The release file is read before any application. An exception from any
            // PlsnApplicationLoader constructor propagates out of this constructor.
            ApplicationInfo = PlsnMetaData.Read(global_info_path);
            foreach (var app_dir in application_dirs)
            {
                // List order follows the order returned by GetDirectories. FirstOrDefault in
                // GetApplicationBy depends on that order when two applications share a name.
                Applications.Add(new PlsnApplicationLoader(app_dir));
            }
        }

        /// <summary>
        /// Check internal consisitancy of the plsn data. E.g. unique classifier ids and names.
        /// </summary>
        /// <param name="applications"></param>
        public static void CheckDataConsistency(List<PlsnApplication> applications)
        {
            // All four checks run to completion before anything is thrown, so one call reports
            // every inconsistency at once rather than only the first.
            var error_messages = CheckPlsnApplications(applications);
            error_messages.AddRange(CheckPlsnModels(applications));
            error_messages.AddRange(CheckPlsnClassifiers(applications));
            error_messages.AddRange(CheckPlsnModelClassifierRelations(applications));
            foreach (var error_message in error_messages)
            {
                LogWriter.AddEntry(LogType.ERROR, error_message);
            }

            // A single generic exception follows the log entries, so the details are found only in
            // the log.
            if (error_messages.Count > 0)
            {
                throw new Exception(Catalog.GetString("Some inconsistencies occurred. Please check log file."));
            }
        }

        /// <summary>
        /// Ids and names are compared across all applications, not per application. The dictionary
        /// keeps the name of the first application that used an id, so a duplicate message can name
        /// both. Example: PLSA_001 used by A and again by B gives one message naming B and A. A
        /// third use by C adds another message naming C and A.
        /// </summary>
        private static List<string> CheckPlsnApplications(List<PlsnApplication> applications)
        {
            var error_messages = new List<string>();
            // Match finds the pattern anywhere in the string, so the check only requires that
            // PLSA_ followed by three digits appears somewhere in the id.
            var format_check = new Regex("PLSA_\\d{3}");
            var bag_of_application_ids = new Dictionary<string, string>();
            var bag_of_application_names = new HashSet<string>();
            foreach (var application in applications)
            {
                var try_id = format_check.Match(application.ApplicationId);
                if (!try_id.Success)
                {
                    var error_message = string.Format(Catalog.GetString("The application {0} has an invalid Id format {1} (PLSA_ddd)"), application.ApplicationName, application.ApplicationId);
                    error_messages.Add(error_message);
                }

                // The format check and the duplicate check are independent, so a badly formed id
                // that is also repeated yields two messages.
                if (bag_of_application_ids.ContainsKey(application.ApplicationId))
                {
                    var duplicated_id = bag_of_application_ids[application.ApplicationId];
                    var error_message = string.Format(Catalog.GetString("The applications {0} and {1} has the same application Id {2}."), application.ApplicationName, duplicated_id, application.ApplicationId);
                    error_messages.Add(error_message);
                }
                else
                {
                    bag_of_application_ids.Add(application.ApplicationId, application.ApplicationName);
                }

                // HashSet.Add returns false for a name already seen, so it detects the duplicate
                // and records the name in one step.
                if (!bag_of_application_names.Add(application.ApplicationName))
                {
                    var error_message = string.Format(Catalog.GetString("The application name {0} is not unique."), application.ApplicationName);
                    error_messages.Add(error_message);
                }
            }

            return error_messages;
        }

        /// <summary>
        /// Uniqueness is checked per application, because fresh sets are created for each one; two
        /// applications may reuse the same model id or name. Each model can produce up to three
        /// messages: bad format, repeated id and repeated name.
        /// </summary>
        private
            static List<string> CheckPlsnModels(List<PlsnApplication> applications)
        {
            var error_messages = new List<string>();
            // This uses the same unanchored match as the application check, with the PLSM_ prefix.
            var format_check = new Regex("PLSM_\\d{3}");
            foreach (var application in applications)
            {
                var bag_of_model_ids = new HashSet<string>(); 
                var bag_of_model_names = new HashSet<string>();
                foreach (var model_description in application.ModelData)
                {
                    var try_id = format_check.Match(model_description.Id);
                    if (!try_id.Success)
                    {
                        var error_message = string.Format(Catalog.GetString("[Application (Name  {0}, Id = {1})] Model {2} has an invalid Id format {3} (PLSM_ddd)"), application.ApplicationName, application.ApplicationId, model_description.Name, model_description.Id);
                        error_messages.Add(error_message);
                    }

                    if (!bag_of_model_ids.Add(model_description.Id))
                    {
                        var error_message = string.Format(Catalog.GetString("[Application (Name  {0}, Id = {1})] The model Id {2} is not unique."), application.ApplicationName, application.ApplicationId, model_description.Id);
                        error_messages.Add(error_message);
                    }

                    if (!bag_of_model_names.Add(model_description.Name))
                    {
                        var error_message = string.Format(Catalog.GetString("[Application (Name  {0}, Id = {1})] The model name {2} is not unique."), application.ApplicationName, application.ApplicationId, model_description.Name);
                        error_messages.Add(error_message);
                    }
                }
            }

            return error_messages;
        }

        /// <summary>
        /// Mirrors the model check for classifiers: the PLSC_ddd format, plus ids and names that
        /// must be unique within one application only.
        /// </summary>
        private static List<string> CheckPlsnClassifiers(List<PlsnApplication> applications)
        {
            var error_messages = new List<string>();
            var format_check = new Regex("PLSC_\\d{3}");
            foreach (var application in applications)
            {
                var bag_of_classifer_ids = new HashSet<string>();
                var bag_of_classifer_names = new HashSet<string>();
                foreach (var classifier in application.Classifiers)
                {
                    var try_id = format_check.Match(classifier.Id);
                    if (!try_id.Success)
                    {
                        var error_message = string.Format(Catalog.GetString("[Application (Name  {0}, Id = {1})] Classifier {2} has an invalid Id format {3} (PLSC_ddd)"), application.ApplicationName, application.ApplicationId, classifier.Name, classifier.Id);
                        error_messages.Add(error_message);
                    }

                    if (!bag_of_classifer_ids.Add(classifier.Id))
                    {
                        var error_message = string.Format(Catalog.GetString("[Application (Name  {0}, Id = {1})] The classifier Id {2} is not unique."), application.ApplicationName, application.ApplicationId, classifier.Id);
                        error_messages.Add(error_message);
                    }

                    if (!bag_of_classifer_names.Add(classifier.Name))
                    {
                        var error_message = string.Format(Catalog.GetString("[Application (Name  {0}, Id = {1})] The classifier name {2} is not unique."), application.ApplicationName, application.ApplicationId, classifier.Name);
                        error_messages.Add(error_message);
                    }
                }
            }

            return error_messages;
        }

        /// <summary>
        /// Checks both directions between an application's models and its classifiers' criteria.
        /// Example: models PLSM_001 and PLSM_002, with a classifier whose criteria name PLSM_001
        /// and PLSM_009, give two messages: one for the missing PLSM_002 and one for the unknown
        /// PLSM_009. Classify looks up a criterion for each result's model id with First, which
        /// throws when none exists.
        /// </summary>
        private static List<string> CheckPlsnModelClassifierRelations(List<PlsnApplication> applications)
        {
            var error_messages = new List<string>();

            foreach (var application in applications)
            {
                foreach (var model_data in application.ModelData)
                {
                    #region Check each model has a related criterion in each classifier.
                    foreach (var classifier in application.Classifiers)
                    {
                        var criteron_model_ids = classifier.DetectionCriteria.Select(c => c.ModelId).ToList();
                        if (!criteron_model_ids.Contains(model_data.Id))
                        {
                            var error_message = string.Format(Catalog.GetString("[Application (Name  {0}, Id = {1})] [Classifier (Name  {2}, Id = {3})] Classifier does not implement a criterion with model Id {4}."), application.ApplicationName, application.ApplicationId, classifier.Name, classifier.Id, model_data.Id);
                            error_messages.Add(error_message);
                        }
                    }
                    #endregion
                }

                #region Check each criterion of each classifier corresponds to a model Id
                // Membership is tested against this application's own model ids only, so a
                // criterion naming a model of another application is reported.
                var model_ids = application.ModelData.Select(m => m.Id).ToList();
                foreach (var classifier in application.Classifiers)
                {
                    foreach (var criterion in classifier.DetectionCriteria)
                    {
                        if (!model_ids.Contains(criterion.ModelId))
                        {
                            var error_message = string.Format(Catalog.GetString("[Application (Name  {0}, Id = {1})] [Classifier (Name  {2}, Id = {3})] Criterion Id {4} has no relations to the model ids."), application.ApplicationName, application.ApplicationId, classifier.Name, classifier.Id, criterion.ModelId);
                            error_messages.Add(error_message);
                        }
                    }
                }
                #endregion
            }

            return error_messages;
        }



        /// <summary>
        /// Search an application by its model class name.
        /// </summary>
        /// <param name="model_class_name"></param>
        /// <returns>Null if not found; otherwise its application.</returns>
        public PlsnApplicationLoader GetApplicationBy(string model_class_name)
        {
            // Matches model_class_name against Description.ApplicationName with exact,
            // case-sensitive equality. It returns null when nothing matches and the first entry in
            // Applications when several match.
            return Applications.FirstOrDefault(a => a.Description.ApplicationName == model_class_name);
        }
        #endregion Methods

        #region Properties
        /// <summary>
        /// The constructor fills this list once, with one loader per application folder.
        /// </summary>
        public List<PlsnApplicationLoader> Applications { get; private set; } = new();

        /// <summary>
        /// Release information from global_application_info.xml in the root folder.
        /// </summary>
        public PlsnMetaData ApplicationInfo { get; private set; }
        #endregion Properties
    }
}
