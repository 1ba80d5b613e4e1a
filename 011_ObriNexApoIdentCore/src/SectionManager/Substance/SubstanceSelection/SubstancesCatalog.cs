using System;
using System.Collections.Generic;
using System.Linq;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Authentication;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;
using Obrinex.ApoIdentCore.SectionManager.Specimen;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;

using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection
{
    /// <summary>
    /// Holds the current substance selection and the model classes it is resolved against. State
    /// changes are reported only through the events below, so a UI never has to poll the
    /// properties.
    /// </summary>
    public class SubstancesCatalog
    {
        #region Properties

        /// <summary>
        /// Kept apart from the resolver, so substances of this model class never show up in name or
        /// id matching.
        /// </summary>
        private IdentModelClass not_measurable_model_class_from_server;
        private bool is_substance_selected;
        private bool is_nir_measurable;

        public delegate void ErrorHandler(string info);

        public event EventHandler SubstanceSelectionChanged;
        public event EventHandler SeveralModelClassesDetected;
        public event EventHandler MultipleClassificationDetected;
        public event EventHandler BeginSubstanceSelection;
        public event EventHandler SubstanceSelectionAborted;
        public event EventHandler SubstanceSelectionStateChanged;
        public event EventHandler SubstanceMeasurableStateChanged;

        /// <summary>
        /// This event is triggered if exchange data are incomplete.
        /// </summary>
        public event ErrorHandler ExchangeDataErrorDetected;
        public event ErrorHandler NoExchangeSubstanceIdentified;
        public event EventHandler ExchangeFuzzySubstanceNameIdentified;
        
        
        public string FuzzyName { get; set; } = string.Empty;

        public SubstanceSelectionType SelectionType { get; set; }
        public IdentSubstance Substance { get; set; }
        public IdentModelClass ModelClass { get; private set; }
        public IdentClassification Classification { get; private set; }
        public string SelectedSubstanceName { get; private set; }
        public string SelectedDefaultName { get; private set; }
        public string SelectedLatinName { get; private set; }
        public ClassificationType ClassificationType { get; private set; }
        public HashSet<string> Synonnyms { get; private set; }
        public string SubstanceTradeName { get; private set; }
        public AnalysisType AnalysisType { get; private set; }
        public List<IdentSubstance> PreselectedSubstances { get; private set; }
        public ExchangeDataSet ExchangeData { get; private set; }
        public bool SelectionFromMatch { get; set; }



        public bool IsSubstanceSelected
        {
            get => is_substance_selected;
            private set
            {
                // Setting the same value again raises no event, so listeners only hear about real
                // transitions.
                if (is_substance_selected == value)
                {
                    return;
                }
                is_substance_selected = value;
                SubstanceSelectionStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A substance is only nir measurable if the attached user has the permission
        /// to measure this substance.
        /// In several labs the users are only allowed to use the substances of a
        /// default model class, for all other non-listed substances, the users
        /// don't have the permission for a measurement
        /// </summary>
        public bool IsSelectedSubstanceNirMeasurable
        {
            get => is_nir_measurable;
            private set
            {
                // Like IsSubstanceSelected, this raises SubstanceMeasurableStateChanged only when
                // the value actually flips.
                if (is_nir_measurable == value)
                {
                    return;
                }
                is_nir_measurable = value;
                SubstanceMeasurableStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        
        /// <summary>
        /// Resolver object that can be used to match name, synonyms amd ids against.
        /// </summary>
        SubstanceResolver Resolver { get; set; }
        #endregion

        #region Constructor
        public SubstancesCatalog()
        {
            // Reset runs before the resolver exists, so it must never touch Resolver; Clear relies
            // on it for that.
            Reset();
            Resolver = new SubstanceResolver();
        }
        #endregion

        #region Public methods
        public void Clear()
        {
            Reset();
            Resolver.Clear();

        }

        /// <summary>
        /// Clears the selection state but keeps the loaded model classes in the resolver. Because
        /// IsSubstanceSelected goes back to false here, SubstanceSelectionStateChanged can fire
        /// during Reset.
        /// </summary>
        public void Reset()
        {
            PreselectedSubstances = new List<IdentSubstance>();

            FuzzyName = string.Empty;

            SelectionType = SubstanceSelectionType.None;
            Substance = null;
            Classification = null;
            ModelClass = null;

            SelectedSubstanceName = string.Empty;
            SelectedDefaultName = string.Empty;
            SelectedLatinName = string.Empty;
            ClassificationType = ClassificationType.Undefined;
            Synonnyms = new HashSet<string>();

            SubstanceTradeName = string.Empty;

            ExchangeData = null;

            IsSubstanceSelected = false;
            AnalysisType = default(AnalysisType);
        }

        public void AddModelClass(IdentModelClass model_class)
        {
            // A not-measurable server model class is stored on its own, as the user database class
            // that the profiles' extensions start from, and returns before it reaches the resolver.
            if (model_class.DatabaseInfo.DatabaseType == AccessDatabaseType.NotMeasurableModelServer)
            {
                model_class.DatabaseInfo = IdentModelClass.GetUserDefinedDatabaseInfo();
                NotMeasurableModelClassFromServer = model_class;
                return;
            }

            Resolver.AddModelClass(model_class);
        }

        public void RefreshUserDefinedSubstances(IdentModelClass other_user_model)
        {
            // remove any old user defined model classes
            Resolver.RemoveUserdefinedModelClass();

            if (other_user_model == null)
            {
                return;
            }
            if (other_user_model.DatabaseInfo.DatabaseType != AccessDatabaseType.UserDatabase)
            {
                return;
            }

            // The null check repeats the earlier one and is always false here; an empty
            // classification list ends the refresh with no user model class in the resolver.
            if (other_user_model   == null 
                || 0 == other_user_model.Classifications.Count)
            {
                //! modelclass was successfully loaded, but classifications are empty
                return;
            }

            // Init resolver for further matching against only when substances are visible
            other_user_model.InitResolver();
       
            // A model class whose substances are all hidden is left out, because it could never
            // give a match.
            if (other_user_model.Classifications
                .SelectMany(x => x.Substances)
                .Count(x => x.IsVisible) == 0)
            {
                //! there are no visible substances
                return;
            }

            Resolver.AddModelClass(other_user_model);
        }

        public void ChangeModelClass()
        {
            // given this is represented in a tree, if a model class gets change
            // at most ONE particular substance selection is selected (from user)
            var selected_substance_if_any = PreselectedSubstances.First(item => item.FromUserSelected == true);

            SetNewSubstance(selected_substance_if_any);
        }

        /// <summary>
        /// Function called from external class to start detection of matching model classes
        /// </summary>
        public void ShowModelClassDetection()
        {
            // With one or no candidates there is nothing to choose from, so no dialog is
            // requested.
            if (IsPreselectionUnique)
            {
                return;
            }
            SeveralModelClassesDetected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Function called from external class to show more detailed substance info
        /// </summary>
        public void ShowSubstanceInfo()
        {
            MultipleClassificationDetected?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Properties

        public List<SubstanceListAutoCompletionEntry> AutoCompletionEntries => Resolver.AutoCompletionEntries;

        // Reset the FromUserSelected member
        public void ResetUserSelections()
        {
            foreach (var val in PreselectedSubstances)
            {
                val.FromUserSelected = false;
            }
        }

        public void SortPreselectedSubstanceByFuzzyName()
        {
            // Each call replaces the list with a new sorted copy, so a caller holding the old list
            // reference does not see the new order.
            PreselectedSubstances = PreselectedSubstances.OrderBy(item => item.BestReferenceName).ToList();
        }

        public void SortPreselectedSubstanceByCategory()
        {
            PreselectedSubstances = PreselectedSubstances.OrderBy(item => item.Classification.ClassificationType).ToList();
        }

        /// <summary>
        /// True for zero candidates too, so an empty preselection counts as unique.
        /// </summary>
        public bool IsPreselectionUnique => PreselectedSubstances.Count < 2;

        public bool IsYellowSubstance => ClassificationType == ClassificationType.DifferentRestrictedSimilarity;
        public HashSet<string> AllSubstanceNames => Resolver.AllSubstanceNames;

        public List<IdentModelClass> AllModelClasses => Resolver.AllModelClasses;
        public List<IdentModelClass> MasterModelClasses => Resolver.MasterModelClasses;
        public List<IdentModelClass> ValidationDocuModelClasses
        {
            get
            {
                return AllModelClasses.Where(m => m.HasValidationDocument).ToList();
            }
        }

        public List<IdentModelClass> AdditionalTestModelClasses
        {
            get
            {
                return AllModelClasses.Where(m => m.HasAdditionalTestDocument).ToList();
            }
        }


        public List<IdentModelClass> SubstanceDocuModelClasses
        {
            get
            {
                return AllModelClasses.Where(m => m.DatabaseInfo.AnyalysisType == AnalysisType.Identification).ToList();
            }
        }

        public IdentModelClass NotMeasurableModelClassFromServer 
        {
            get 
            { 
                // Each read returns a fresh clone, so callers cannot change the stored instance;
                // read it once and keep the result rather than comparing successive reads.
                return not_measurable_model_class_from_server?.Clone();
            }
            private set
            {
                not_measurable_model_class_from_server = value;
            }
        }

        /// <summary>
        /// This flag indicates the desired behavior for confirmation dialogues to work
        /// 
        /// If the value is here:
        ///         true, the corresponding action will be confirmed by the
        ///         dialogue (usually a save, cancel or delete operation was required).
        ///         The variable is set within the dialog itself.
        ///         On the way back to the caller it is evaluated how to proceed.
        ///
        ///         false, the operation will be canceled and all related status
        ///         messages are released from GuiBlock (GUI is available for user).
        /// </summary>
        public bool ContinueAction { get; set; }
        #endregion

        #region Methods
        public bool SelectSubstance(string substance_name)
        {
            bool can_continue = true;

            // Picking the name already selected is a no-op and reports that the caller may go on.
            if (SelectedSubstanceName == substance_name)
            {
                return can_continue;
            }

            // An unknown name raises SubstanceSelectionAborted but still returns true, and the
            // current selection stays as it is.
            if (Resolver.GetSubstanceInfosByName(substance_name).Count == 0)
            {
                SubstanceSelectionAborted?.Invoke(this, EventArgs.Empty);
                return can_continue;
            }

            Reset();
            // The resolver is asked a second time here because Reset above has cleared
            // PreselectedSubstances.
            PreselectedSubstances = Resolver.GetSubstanceInfosByName(substance_name);
            SetBestReferenceSubstanceName(substance_name);

            SelectionType = SubstanceSelectionType.FromAutoCompletion;
            WriteKindOfSubstanceSelection();
            // Returns false when several matches exist and the user has to choose through the
            // SeveralModelClassesDetected handler.
            can_continue = SelectModelClass();
            return can_continue;
        }

        public void SelectSubstance(ExchangeDataSet exchange_data_set)
        {
            // The earlier selection is cleared before validation, so a rejected import still
            // leaves nothing selected.
            Reset();

            string missing_element = exchange_data_set.Check();
            if (!string.IsNullOrEmpty(missing_element))
            {
                var s = string.Format(Catalog.GetString("Cannot import data, due to missing data: {0}"), missing_element);
                ExchangeDataErrorDetected?.Invoke(s);
                return;
            }

            if (!string.IsNullOrEmpty(exchange_data_set.ObrinexSubstanceId))
            {
                PreselectedSubstances = Resolver.GetSubstanceInfosById(exchange_data_set.ObrinexSubstanceId);
            }

            // When no id is given, or the id matches nothing, the lookup falls back to fuzzy
            // matching on the primary name.
            if (PreselectedSubstances.Count == 0)
            {
                // given name is not a substance, then proceed with the dialogues and process the given substanceTradeName
                // find fuzzy parameters form the databases
                PreselectedSubstances = FindFuzzyDialogParameter(exchange_data_set.PrimarySubstanceName);

                // No substance conditions checked with last fuzzy
                if (PreselectedSubstances.Count == 0)
                {
                    NoExchangeSubstanceIdentified?.Invoke(NoDataExchangeDataFoundMessage(exchange_data_set));
                    return;
                }

                // The data set is kept so EndSelectSubstance can finish the selection after the
                // user has picked from the fuzzy matches.
                ExchangeData = exchange_data_set;

                FuzzyName = exchange_data_set.PrimarySubstanceName;
                ExchangeFuzzySubstanceNameIdentified?.Invoke(this, EventArgs.Empty);
                return;
            }

            // Substance was found!
            SetBestReferenceSubstanceName(exchange_data_set.PrimarySubstanceName);
            SubstanceTradeName = exchange_data_set.PrimarySubstanceName;
            SelectionType = SubstanceSelectionType.ThirdParty;
            ExchangeData = exchange_data_set;
            WriteKindOfSubstanceSelection();
            SelectModelClass();
        }

        public void EndSelectSubstance()
        {
            // Only the entries the user ticked are kept; if none are ticked the dialog counts as
            // cancelled.
            PreselectedSubstances = PreselectedSubstances.Where(item => item.FromUserSelected == true).ToList();

            if (PreselectedSubstances.Count == 0)
            {
                // nothing selected and canceled by the user
                return;
            }

            // ExchangeData must be set, as it is by the fuzzy path of
            // SelectSubstance(ExchangeDataSet); otherwise this line throws.
            SetBestReferenceSubstanceName(ExchangeData.PrimarySubstanceName);
            SubstanceTradeName = ExchangeData.PrimarySubstanceName;
            SelectionType = SubstanceSelectionType.ThirdParty;
            WriteKindOfSubstanceSelection();
            SelectModelClass();
        }

        /// <summary>
        /// depending on the number of hits, a substance is set or the user
        /// has to give this information by himself
        /// returns false if operation was halted
        /// </summary>
        /// <returns></returns>
        private bool SelectModelClass()
        {
            IdentSubstance selected_substance = null;
            // Any count other than one goes to the chooser. With an empty list, First throws, so
            // callers must pass at least one candidate.
            if (PreselectedSubstances.Count == 1)
            {
                selected_substance = PreselectedSubstances.First();
            }
            else
            {
                FuzzyName = PreselectedSubstances.First().BestReferenceName;
                SeveralModelClassesDetected?.Invoke(this, EventArgs.Empty);
                return false;
            }

            SetNewSubstance(selected_substance);
            return true;
        }

        public void FinishedSelectModelClass()
        {
            IdentSubstance selected_substance = null;
            // find first where value is true, because there could be other entries
            // (matching positively from other model classes) with flag set to false
            selected_substance = PreselectedSubstances.First(item => item.FromUserSelected == true);

            SetNewSubstance(selected_substance);
        }

        private void SetNewSubstance(IdentSubstance substance)
        {
            Substance = substance;
            ModelClass = substance.ModelClass;
            Classification = substance.Classification;
            SelectedSubstanceName = substance.BestReferenceName;
            SelectedDefaultName = Substance.PrimaryDefaultName;
            SelectedLatinName = Substance.PrimaryLatinName;
            ClassificationType = Classification.ClassificationType;
            AnalysisType = ModelClass.DatabaseInfo.AnyalysisType;

            HashSet<string> exclude = new HashSet<string>();
            exclude.Add(SelectedSubstanceName);
            if (!string.IsNullOrEmpty(SelectedLatinName))
            {
                exclude.Add(SelectedLatinName);
            }
            Synonnyms = substance.GetSynonyms(exclude);

            // After the selection, the candidates are rebuilt from every model class that lists
            // the chosen name, which makes a later ChangeModelClass possible.
            PreselectedSubstances = Resolver.GetSubstanceInfosByName(substance.BestReferenceName);
            IsSubstanceSelected = true;
            // SubstanceSelectionChanged fires last, so its handlers see every property already
            // updated, including both flags.
            IsSelectedSubstanceNirMeasurable = Classification.IsNirMeasurable;
            

            SubstanceSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// resets the FuzzyScore if identical to the name in the database
        /// </summary>
        /// <param name="reference_substance_name"></param>
        private void SetBestReferenceSubstanceName(string reference_substance_name)
        {
            // Each candidate computes its fuzzy fields against the given name, and those fields
            // decide BestReferenceName for sorting and display.
            foreach (var val in PreselectedSubstances)
            {
                val.FindFuzzyParameters(reference_substance_name);
            }
        }


        private List<IdentSubstance> FindFuzzyDialogParameter(string reference_substance_name)
        {
            foreach (var item in Resolver.AllModelClasses)
            {
                // Scores are computed in place on every model class first, then read back by the
                // filter below.
                item.CalcFuzzy(reference_substance_name);
            }

            // A substance counts as a fuzzy match only with a score of at least 0.71.
            var results = Resolver.AllModelClasses.SelectMany(m => m.GetAllSubstances()).Where(s => s.FuzzyScore >= 0.71).ToList();
            return results;
        }

        private bool IsProtocolSaved()
        {
            // Starts as false, so the action counts as declined unless a BeginSubstanceSelection
            // handler sets ContinueAction to true.
            ContinueAction = false;
            BeginSubstanceSelection?.Invoke(this, EventArgs.Empty);
            return ContinueAction;
        }

        private void WriteKindOfSubstanceSelection()
        {
            // Writes one line per candidate so the log shows which model classes were offered for
            // the selection.
            var logoutput = string.Format("Substance was selected by {0}\n", SelectionType);
            foreach (var item in PreselectedSubstances)
            {
                logoutput +=
                    string.Format(" => SubstanceId = {0}; SubstanceName = {1}; ModelClass = {2}; ",
                        item.Id, item.BestReferenceName, item.ModelClass.Name);
            }
            Console.WriteLine(logoutput);
        }

        private string NoDataExchangeDataFoundMessage(ExchangeDataSet exchange_data_set)
        {
            return string.Format(
                Catalog.GetString(
                    "Cannot find or resolve substance name '{0}'. If you want to delete this import data, please use the '{1}'-application."),
                   exchange_data_set.PrimarySubstanceName, exchange_data_set.Application);
        }
        #endregion
    }
}
