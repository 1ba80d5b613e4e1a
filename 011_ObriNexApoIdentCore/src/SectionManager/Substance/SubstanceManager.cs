/*
 * Coordinates the substance section: it owns the substance catalog, the PDF document set and the
 * BAK marking field, and passes server start and stop, settings, document, log and analysis calls
 * on to the remote manager. The constructor parses the application version and subscribes to
 * loading progress, so model classes reported while data loads are added to the catalog. It then
 * decides which analysis modules count as available by matching each module's major.minor version
 * against the application's. Start flags kept here let StopServers stop only the servers whose
 * start reported no error. After a substance is chosen, UpdateAfterSubstanceSelection copies the
 * profile's BAK marking, may override it with development report data, and refreshes the remote
 * authentication set.
 */
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.Quantification;
using Obrinex.AnalysisModule.Remoting;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.Remoting;
using Obrinex.ApoIdentCore.SectionManager.Substance.Fields;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.ApoIdentCore.SoftwareDevelopment;
using Obrinex.ApoIdentCore.SoftwareDevelopment.Spectra;
using Obrinex.Common;
using Obrinex.Common.I18n;
using Obrinex.SGS;
using Obrinex.Spectroscopy;
using Obrinex.Pdf.SubstanceOverview;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Obrinex.ApoIdentCore.SectionManager.Substance
{
    public class SubstanceManager : ISectionManager
    {
        public BakMarkingField BakMarking { get; private set; } = new BakMarkingField();

        private Regex VersionRegex { get; set; } = new Regex(@"\d+\.\d+");

        /// <summary>
        /// The order matters: ApoIdentVersion and GlobalStates must be set before
        /// ResetAvailableModules, because the version checks it runs compare against
        /// ApoIdentVersion and record results in GlobalStates.
        /// </summary>
        public SubstanceManager(Func<ProfileManager> profile_manager, IRemoteManager remote_manager, ApoIdentFileSystem file_system, GlobalStates global_states, DevelopmentSupport development_support)
        {
            RemoteManager = remote_manager;
            ApoIdentVersion = GetVersion(ApoIdentInfo.QSAssemblyVersion);
            RemoteManager.LoadingProgressed += OnLoadingDataProgressed;
            SubstancesCatalog = new SubstancesCatalog();
            Pdfs = new(profile_manager, this, file_system);

            GlobalStates = global_states;
            ResetAvailableModules();

            DevelopmentSupport = development_support;
        }

        /// <summary>
        /// A sender that is not an IdentModuleConnector is handled as a QuantifierModuleConnector,
        /// and its quantifier model class is converted, so the catalog receives an IdentModelClass
        /// either way.
        /// </summary>
        public void OnLoadingDataProgressed(object sender, EventArgs e)
        {
            IdentModelClass ident_model_class = null;
            if (sender is IdentModuleConnector)
            {
                ident_model_class = (sender as IdentModuleConnector).CurrentModelClass as IdentModelClass;
            }
            else
            {
                ident_model_class = ((sender as QuantifierModuleConnector).CurrentModelClass
                    as QuantifierModelClass).ConvertToIdentModelClass();
            }

            SubstancesCatalog.AddModelClass(ident_model_class);
        }

        /// <summary>
        /// IsUpdatingDocuments stays true while the old PDFs are cleaned and the new ones fetched.
        /// Availability comes from the identification flag unless the type is Quantification. The
        /// five document updates run only when CheckForPdfUpdates reports an update.
        /// </summary>
        public void LoadRemotePdfs(AnalysisType analysis_type, bool is_es20)
        {
            IsUpdatingDocuments = true;
            Pdfs.Clean();

            bool module_available = GlobalStates.IsIdentModuleAvailable;
            if (analysis_type == AnalysisType.Quantification)
            {
                module_available = GlobalStates.IsQuantifierModuleAvailable;
            }
            if (Pdfs.CheckForPdfUpdates(analysis_type, is_es20, module_available))
            {
                Pdfs.UpdateSubstancePdfs(analysis_type);
                Pdfs.UpdateValidationDocuments(analysis_type);
                Pdfs.UpdateAdditionalTestsPdfs(analysis_type);
                Pdfs.UpdateCertificate(analysis_type);
                Pdfs.UpdateLicenseText(analysis_type);
            }

            IsUpdatingDocuments = false;
        }

        /// <summary>
        /// Events are switched off while the profile value and any test override are written, so
        /// only the final value is set with events on again. The authentication set then uses the
        /// catalog's current model class and substance id, so a substance must be selected first.
        /// </summary>
        public void UpdateAfterSubstanceSelection(ProfileManager profile_manager)
        {
            BakMarking.FireEvent = false;
            BakMarking.Entry = profile_manager.CurrentProfile.BakMarking.CurrentValue;
            SetTestBakMarking();
            BakMarking.FireEvent = true;

            RemoteManager.UpdateAuthentificationSet(SubstancesCatalog.ModelClass, SubstancesCatalog.Substance.Id);
        }

        /// <summary>
        /// Unlike Reset, this also empties the catalog's contents instead of only resetting its
        /// selection state.
        /// </summary>
        public void Clear()
        {
            Reset();

            SubstancesCatalog.Clear();
        }

        /// <summary>
        /// Restores the BAK marking default without raising its change event, then resets the
        /// catalog.
        /// </summary>
        public void Reset()
        {
            BakMarking.FireEvent = false;
            BakMarking.SetDefaultValue();
            BakMarking.FireEvent = true;

            SubstancesCatalog.Reset();
        }

        /// <summary>
        /// Maps each model class name to the matching substance's primary name; if a model class
        /// name matches twice, for example when two catalog names clean to the same value, the last
        /// match is kept.
        /// </summary>
        public Dictionary<string, string> CheckUniqueSubstanceName(string cleaned_substance_name)
        {
            // The argument is compared as given, so it must already be cleaned with
            // xCleanForSubstanceSearch to match; the lookup by model class uses the raw catalog
            // name. No match gives an empty dictionary.
            Dictionary<string, string> found_list = new Dictionary<string, string>();

            foreach (var name in SubstancesCatalog.AllSubstanceNames)
            {
                var cleaned_name = name.xCleanForSubstanceSearch();
                if (cleaned_name == cleaned_substance_name)
                {
                    foreach (var model_class in SubstancesCatalog.AllModelClasses)
                    {
                        var substance = model_class.GetSubstanceBySubstanceName(name);
                        if (substance != null)
                        {
                            found_list[model_class.Name] = substance.PrimaryDefaultName;
                        }
                    }
                }
            }

            return found_list;
        }

        public bool IsComplete => SubstancesCatalog.IsSubstanceSelected;

        public SubstancePdfs Pdfs { get; private set; }

        public SubstancesCatalog SubstancesCatalog { get; private set; }

        public bool IsUpdatingDocuments { get; private set; }

        /// <summary>
        /// Clears the list and adds a module only when its version check passes and its server is
        /// installed. The version check runs first, so ServerIsInstalled is not queried for a
        /// module whose version fails. AddInstallation gets true for identification and false for
        /// quantification.
        /// </summary>
        public void ResetAvailableModules()
        {
            GlobalStates.ResetAvailableModules();
            if (HasValidIMVersion && IsModuleInstalled(AnalysisType.Identification))
            {
                GlobalStates.AddInstallation(true);
            }

            if (HasValidQMVersion && IsModuleInstalled(AnalysisType.Quantification))
            {
                GlobalStates.AddInstallation(false);
            }
        }

        private bool HasValidIMVersion
        {
            get
            {
                var settings = GetRemoteSettings(AnalysisType.Identification);

                // A missing TestVersion counts as a test build and makes the module invalid.
                if (settings.TestVersion.GetValueOrDefault(true))
                {
                    return false;
                }

                Version module_version = GetVersion(settings.ModuleVersion);

                return ApoIdentVersion == module_version;
            }
        }

        private bool HasValidQMVersion
        {
            get
            {
                var settings = GetRemoteSettings(AnalysisType.Quantification);

                // Beyond the identification check, the quantifier module must also report
                // IsApoIdent_2_1.
                if (!settings.IsApoIdent_2_1)
                {
                    return false;
                }

                if (settings.TestVersion.GetValueOrDefault(true))
                {
                    return false;
                }

                Version module_version = GetVersion(settings.ModuleVersion);

                return ApoIdentVersion == module_version;
            }
        }

        /// <summary>
        /// Returns true when an available module's settings list at least one validated
        /// classifier.
        /// </summary>
        public bool HasValidationData
        {
            get
            {
                if (GlobalStates.IsIdentModuleAvailable)
                {
                    var settings = GetRemoteSettings(AnalysisType.Identification);
                    if (settings.ValidatedClassifiers.Count > 0)
                    {
                        return true;
                    }
                }

                if (GlobalStates.IsQuantifierModuleAvailable)
                {
                    var settings = GetRemoteSettings(AnalysisType.Quantification);
                    if (settings.ValidatedClassifiers.Count > 0)
                    {
                        return true;
                    }
                }
                return false;

            }
        }

        /// <summary>
        /// An available identification module is enough on its own. The quantifier counts only when
        /// its settings list at least one additionally tested classifier.
        /// </summary>
        public bool HasAdditionalData
        {
            get
            {
                if (GlobalStates.IsIdentModuleAvailable)
                {
                    return true;
                }

                if (GlobalStates.IsQuantifierModuleAvailable)
                {
                    var settings = GetRemoteSettings(AnalysisType.Quantification);
                    if (settings.AdditionalTestedClassifiers.Count > 0)
                    {
                        return true;
                    }
                }
                return false;

            }
        }

        public bool IsModuleInstalled(AnalysisType analysis_type)
        {
            return RemoteManager.ServerIsInstalled(analysis_type);
        }

        /// <summary>
        /// Invalid yields "NO CREATOR". Otherwise the result reads like "&lt;NAME&gt;
        /// &lt;FullVersion&gt;, IdentModule &lt;ModuleVersion&gt;", and any type other than
        /// Identification gets the QuantifierModule label.
        /// </summary>
        public string GetModuleCreatorName(AnalysisType analysis_type)
        {
            if (analysis_type == AnalysisType.Invalid || analysis_type == AnalysisType.Invalid)
            {
                return "NO CREATOR";
            }

            string result = ApoIdentInfo.NAME + " " + ApoIdentInfo.FullVersion;
            var server_info = RemoteManager.GetServerInfo(analysis_type);

            if (analysis_type == AnalysisType.Identification)
            {
                result += ", IdentModule " + server_info.Version.ModuleVersion;
            }
            else
            {
                result += ", QuantifierModule " + server_info.Version.ModuleVersion;
            }

            return result;
        }

        /// <summary>
        /// Any type other than Identification sets the quantifier flag. A flag is true only when
        /// the remote result has no error, and StopServers relies on it.
        /// </summary>
        public RemoteState StartServer(AnalysisType analysis_type)
        {
            Console.WriteLine("Starting {0}", analysis_type.GetProductName());
            var result = RemoteManager.StartServer(analysis_type);

            if (analysis_type == AnalysisType.Identification)
            {
                IdentServerIsStarted = result.NoError;
            }
            else
            {
                QuantifierServerIsStarted = result.NoError;
            }

            return result.Clone();
        }

        /// <summary>
        /// Flags are cleared after stopping, so a second call stops nothing.
        /// </summary>
        public void StopServers()
        {
            if (IdentServerIsStarted)
            {
                RemoteManager.StopServer(AnalysisType.Identification);
                IdentServerIsStarted = false;
            }

            if (QuantifierServerIsStarted)
            {
                RemoteManager.StopServer(AnalysisType.Quantification);
                QuantifierServerIsStarted = false;
            }
        }

        public AnalysisServerInfo GetServerInfo(AnalysisType analysis_type)
        {
            return RemoteManager.GetServerInfo(analysis_type);
        }

        public RemoteState RegisterDevice(AnalysisType analysis_type, IDevice device)
        {
            return RemoteManager.RegisterDevice(analysis_type, device).Clone();
        }

        public RemoteState LoadData(AnalysisType analysis_type)
        {
            return RemoteManager.LoadModelData(analysis_type).Clone();
        }

        public RemoteSettings GetRemoteSettings(AnalysisType analysis_type)
        {
            return RemoteManager.GetSettings(analysis_type);
        }

        public byte[] GetValidationDocument(IdentModelClass model_class)
        {
            return RemoteManager.GetValidationDocument(model_class);
        }

        public byte[] GetAdditionalTestDocument(IdentModelClass model_class = null)
        {
            return RemoteManager.GetAdditionalTestDocument(model_class);
        }

        public byte[] GetLicense(AnalysisType analysis_type)
        {
            return RemoteManager.GetLicense(analysis_type);
        }

        public byte[] GetUpdateChanges()
        {
            return RemoteManager.GetIdentUpdateChanges();
        }

        /// <summary>
        /// A null argument makes Regex.Match throw, and a string without "digits.digits" gives an
        /// empty match that Version rejects; both are caught and become 0.0.
        /// </summary>
        Version GetVersion(string value)
        {
            try
            {
                return new Version(VersionRegex.Match(value).Value);
            }
            catch (Exception)
            {
                return new Version("0.0");
            }
        }

        /// <summary>
        /// The authentication set is refreshed from the selected substance before every analysis,
        /// so a substance must be selected. Identification returns the classification result; every
        /// other type is quantified.
        /// </summary>
        public object Analyse(AnalysisType analysis_type, Spectrum spectrum)
        {
            RemoteManager.UpdateAuthentificationSet(SubstancesCatalog.Substance.ModelClass, SubstancesCatalog.Substance.Id);

            if (analysis_type == AnalysisType.Identification)
            {
                return RemoteManager.Classify(spectrum);
            }
            else
            {
                return RemoteManager.Quantify(spectrum);
            }
        }

        public void DiscardResults()
        {
            RemoteManager.DiscardResults();
        }

        public Dictionary<string, byte[]> GetLogFiles(AnalysisType analysis_type)
        {
            return RemoteManager.GetLogFiles(analysis_type);
        }

        /// <summary>
        /// Null for Invalid, quantifier info for Quantification, identification info for every
        /// other type.
        /// </summary>
        public AnalysisServerInfo CurrentServerInfo
        {
            get
            {
                if (SubstancesCatalog.AnalysisType == AnalysisType.Invalid)
                {
                    return null;
                }

                if (SubstancesCatalog.AnalysisType == AnalysisType.Quantification)
                {
                    return GetServerInfo(AnalysisType.Quantification);
                }

                return GetServerInfo(AnalysisType.Identification);
            }
        }

        public Version ApoIdentVersion { get; private set; }

        /// <summary>
        /// Set by StartServer from the remote result and cleared by StopServers.
        /// </summary>
        bool IdentServerIsStarted { get; set; }
        bool QuantifierServerIsStarted { get; set; }

        public IRemoteManager RemoteManager { get; set; }
        GlobalStates GlobalStates { get; set; }

        /// <summary>
        /// Runs only in test mode with the Report flag and a model class in the catalog. For
        /// example, model class id "PLSA_001" selects the cannabis data and copies its BAK marking.
        /// The generic data matches neither type check, so the entry stays unchanged.
        /// </summary>
        public void SetTestBakMarking()
        {
            if (!DevelopmentSupport.IsTestMode)
            {
                return;
            }

            if (!DevelopmentSupport.Mode.HasFlag(DevelopmentMode.Report))
            {
                return;
            }

            string model_class_id = SubstancesCatalog?.ModelClass?.Id;
            if (model_class_id == null)
            {
                return;
            }

            var data = DevelopmentSupport.GetReportData(model_class_id);

            if (data is IdentificationReoprtData)
            {
                BakMarking.Entry = (data as IdentificationReoprtData).BakMarking;
            }
            else if (data is CannabisReportData)
            {
                BakMarking.Entry = (data as CannabisReportData).BakMarking;
            }
        }

        private DevelopmentSupport DevelopmentSupport { get; set; }
    }
}
