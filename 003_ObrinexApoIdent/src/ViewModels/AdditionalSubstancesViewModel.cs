/*
 * A dialog view model that shows the substances of one pharmacy profile's classification model,
 * filters them by text, writes visibility toggles back to the model and adds user-defined
 * substances. The constructor calls Stash on the profile manager, and
 * CloseAdditionalSubstanceDialog later saves the model extension and calls Unstash, so the two
 * bracket the dialog's lifetime. CompletedAdditionalSubstances holds every substance of the
 * selected profile, and FilterItems rebuilds FilteredAdditionalSubstances from it whenever the
 * list or FilterText changes. Adding a substance runs name checks, a uniqueness check that may
 * wait on a yes/no question, and then inserts a new classification into the model and rebuilds
 * both lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using Obrinex.AnalysisModule.Identification;
using Obrinex.Unix;
using Obrinex.ApoIdent.Models;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.SectionManager.Pharmacy;
using Microsoft.Extensions.DependencyInjection;

namespace Obrinex.ApoIdent.ViewModels
{
    /// <summary>
    /// Represents AdditionalSubstancesViewModel.
    /// </summary>
    public partial class AdditionalSubstancesViewModel : DialogViewModel
    {
        /// <summary>
        /// Shared by every error and question dialog this view model opens, and localised once
        /// through Catalog.GetString.
        /// </summary>
        private static readonly string ERROR_MESSAGE_TITLE = Catalog.GetString("Error");
        /// <summary>
        /// CurrentProfile is still null here, so UpdateSubstanceList returns at once and
        /// FilterItems runs on an empty list. The list is first filled when InitPharmacyManager
        /// assigns CurrentProfile, which runs OnCurrentProfileChanged.
        /// </summary>
        public AdditionalSubstancesViewModel(AppControl control) : base(control)
        {
            control.ProfileManager.Stash();

            UpdateSubstanceList();

            FilterItems();

            this.InitPharmacyManager(App.ServiceProvider.GetRequiredService<ApoIdentCoreAccessService>().GetProfiles());
            this.SetPharmacyProfileComboBoxState();
        }

        #region TextBoxValidation
        /// <summary>
        /// Necessary delegate for input validation for pc spectrophotmeter.
        /// </summary>
        /// <param name="primary_name">The primary substance name (english).</param>
        /// <param name="latin_name">The latin substance name.</param>
        /// <param name="message">The error message.</param>
        /// <returns></returns>
        public delegate bool ValidateAdditionalSubstanceHandler(string primary_name, string latin_name, out string message);
        #endregion TextBoxValidation

        #region ObservableProperties

        [ObservableProperty]
        private string currentProfile;

        /// <summary>
        /// Called by the generated CurrentProfile setter. A null or empty selection is ignored, and
        /// any other value rebuilds the list for that profile. The inner InitPharmacyManager call
        /// does nothing once PharmacyManager has been set.
        /// </summary>
        partial void OnCurrentProfileChanged(string oldValue, string newValue)
        {
            if (string.IsNullOrEmpty(newValue))
            {
                return;
            }
            this.InitPharmacyManager(App.ServiceProvider.GetRequiredService<ApoIdentCoreAccessService>().GetProfiles());
            this.SetPharmacyProfileComboBoxState();

            this.UpdateSubstanceList();
        }

        [ObservableProperty]
        private PharmacyManager pharmacyManager;

        [ObservableProperty]
        private bool isPharmacyProfileComboBoxEnabled;

        [ObservableProperty]
        private string filterText;

        partial void OnFilterTextChanged(string value)
        {
            this.FilterItems();
        }

        [ObservableProperty]
        private bool canAddSubstance;

        [ObservableProperty]
        private ObservableCollection<Substance> completedAdditionalSubstances = new();

        [ObservableProperty]
        private ObservableCollection<Substance> filteredAdditionalSubstances = new();

        [ObservableProperty]
        private ObservableCollection<Substance> additionalSubstances;

        [ObservableProperty]
        public string newSubstanceName;

        [ObservableProperty]
        public string newLatinName;

        [ObservableProperty]
        public string title;

        #endregion ObservableProperties

        #region Methods

        /// <summary>
        /// Works only on the first call. PharmacyManager is assigned before CurrentProfile, so the
        /// nested OnCurrentProfileChanged call skips this block. If the pharmacy profile manager
        /// has no current profile, CurrentProfile stays null and the list stays empty.
        /// </summary>
        private void InitPharmacyManager(ProfileManager profiles)
        {
            if (this.PharmacyManager == null)
            {
                this.PharmacyManager = this.control.PharmacyManager;

                // set current profile
                if (this.PharmacyManager.ProfileManager.CurrentProfile != null)
                {
                    this.CurrentProfile = this.PharmacyManager.ProfileManager.CurrentProfile.Name;
                }
            }
        }

        private void SetPharmacyProfileComboBoxState()
        {
            // Idle means no quit request, not busy, either connected or holding non-measurable
            // data, and not referencing. Losing any one of these disables the combo box.
            bool server_idle = !this.control.GlobalStates.QuitRequested &&
                               !this.control.GlobalStates.Busy &&
                               (this.control.GlobalStates.ConnectionSuccess || this.control.GlobalStates.HasNotMeasurableData) &&
                               !this.control.MeasurementManager.IsReferencing;

            // The non-short-circuit & on two bools gives the same result as &&. With a single
            // profile the combo box stays disabled however idle the system is.
            this.IsPharmacyProfileComboBoxEnabled = this.control.ProfileManager.AllProfiles.Count > 1 & server_idle;
        }

        /// <summary>
        /// Builds a classification with a fresh GUID id, whose one substance shares that id and
        /// takes the trimmed names. Checks then run in order: primary name, Latin name, equality of
        /// the cleaned names, and uniqueness. A failed Latin, equality or uniqueness check reopens
        /// the add dialog, but an invalid primary name only shows the error.
        /// </summary>
        public async Task AddSubstance(string primary_name_new, string latin_name_new)
        {
            IdentClassification classification = new()
            {
                Id = Guid.NewGuid().ToString(),
                Name = primary_name_new.Trim(),
                ClassificationType = ClassificationType.EP_FHR_M8,
            };

            IdentSubstance substance_new = new()
            {
                Id = classification.Id,
                CanInsert = false,
                IsVisible = true,
                PrimaryDefaultName = primary_name_new.Trim(),
                PrimaryLatinName = latin_name_new.Trim(),
            };

            classification.Substances.Add(substance_new);

            string message = string.Empty;

            // Reads back the object just added, so this is substance_new itself.
            IdentSubstance substance = classification.Substances[0];

            // check for valid pimary default name
            if (!this.IsInputValid(substance.PrimaryDefaultName))
            {
                message = string.Format(Catalog.GetString("The substance name '{0}' is invalid."), substance.PrimaryDefaultName);
                this.SubNotificationManager.AddDialogViewModel(new MessageViewModel(this.control, ERROR_MESSAGE_TITLE, message));
                return;
            }

            // check for valid latin name
            if (!this.IsInputValid(substance.PrimaryLatinName))
            {
                message = string.Format(Catalog.GetString("The Latin name '{0}' is invalid."), substance.PrimaryLatinName);
                this.SubNotificationManager.AddDialogViewModel(new MessageViewModel(this.control, ERROR_MESSAGE_TITLE, message));
                this.ShowAddSubstance();
                return;
            }

            // at last, primary and latin name cannot be equal
            string long_name_clean = StringExtension.xCleanForSubstanceSearch(substance.PrimaryDefaultName);
            string latin_name_clean = StringExtension.xCleanForSubstanceSearch(substance.PrimaryLatinName);
            // Both names are compared after xCleanForSubstanceSearch, so two names that differ
            // only in what that cleaning removes count as equal.
            if (long_name_clean == latin_name_clean)
            {
                message = Catalog.GetString("The substance name and the Latin name must not be equal.");
                MessageViewModel mvm = new(this.control, ERROR_MESSAGE_TITLE, message);
                this.SubNotificationManager.AddDialogViewModel(mvm);
                this.ShowAddSubstance();
                return;
            }

            // Passing true makes duplicate failures refilter the list. The await may suspend until
            // the user answers the question dialog raised for matches in other models.
            bool ok = await this.CheckForUniqueSubstanceNames(substance, true);

            if (!ok)
            {
                return;
            }

            // This check comes after uniqueness, so with no selected profile the user may answer
            // the question and still nothing is added.
            if (this.CurrentProfile == null || this.CurrentProfile == string.Empty)
            {
                return;
            }

            // The live current profile's ModelExtension is used when the selected name matches it.
            // Otherwise the extension is looked up in AllProfiles by the selected name.
            var currentState = this.CurrentProfile == this.control.ProfileManager.CurrentProfile.Name ? this.control.ProfileManager.CurrentProfile.ModelExtension : this.control.ProfileManager.AllProfiles[this.CurrentProfile].ModelExtension;

            // add user defined substance to class model
            currentState.ModelClass.Classifications.Add(classification);

            // update resolver
            currentState.ModelClass.InitResolver();

            // update default substance list
            this.control.SubstanceManager.SubstancesCatalog.RefreshUserDefinedSubstances(this.control.ProfileManager.CurrentProfile.ModelExtension.ModelClass);

            // Rebuilds the list from the model so the new classification's substance appears, then
            // clears CanAddSubstance.
            this.UpdateSubstanceList();
            this.FilterItems();

            this.HideAddSubstance();
        }

        /// <summary>
        /// The input is lowercased and trimmed of spaces, commas, tabs and semicolons. It is then
        /// rejected if it equals IdentSubstance.NOT_AVAILABLE or starts or ends with that marker,
        /// so a name cannot be the placeholder that UpdateSubstanceList puts in for missing Latin
        /// names.
        /// </summary>
        private bool IsInputValid(string substance_name)
        {
            substance_name = substance_name.ToLower().Trim([' ', ',', '\t', ';']);

            if (substance_name == IdentSubstance.NOT_AVAILABLE.ToLower())
            {
                return false;
            }

            // The marker is trimmed of spaces and commas and lowercased so it can match a prefix
            // or suffix of the normalised input.
            string not_available = IdentSubstance.NOT_AVAILABLE.Trim([' ', ',']).ToLower();

            if (substance_name.EndsWith(not_available, StringComparison.InvariantCulture))
            {
                return false;
            }

            if (substance_name.StartsWith(not_available, StringComparison.InvariantCulture))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// CheckUniqueSubstanceName returns a lookup from model name to the primary name of an
        /// existing entry, and the Count checks below show whether any model matched. A match in
        /// the current profile's model is an error and returns false. Matches only in other models
        /// ask the user and return the answer. No matches returns true.
        /// </summary>
        private async Task<bool> CheckForUniqueSubstanceNames(IdentSubstance substance, bool refresh_filter)
        {
            string message = string.Empty;

            string primary_name_clean = StringExtension.xCleanForSubstanceSearch(substance.PrimaryDefaultName);
            string latin_name_clean = StringExtension.xCleanForSubstanceSearch(substance.PrimaryLatinName);

            var primaryNameCheckResult = this.control.SubstanceManager.CheckUniqueSubstanceName(primary_name_clean);
            var latinNameCheckResult = this.control.SubstanceManager.CheckUniqueSubstanceName(latin_name_clean);

            string currentModel = this.control.ProfileManager.CurrentProfile.ModelExtension.ModelClass.Name;

            // A null primary result or an unnamed current model counts as not unique.
            if (primaryNameCheckResult == null || currentModel == null)
            {
                return false;
            }

            if (primaryNameCheckResult.TryGetValue(currentModel, out string existing_primary_name))
            {
                message = string.Format(Catalog.GetString("Substance '{0}' already exists in classifier '{2}'. Please note the entry with the primary name '{1}'."),
                                        substance.PrimaryDefaultName,
                                        existing_primary_name,
                                        currentModel);

                MessageViewModel mvm = new(this.control, ERROR_MESSAGE_TITLE, message);

                this.SubNotificationManager.AddDialogViewModel(mvm);

                this.ShowAddSubstance();

                if (refresh_filter)
                {
                    this.FilterItems();
                }

                return false;
            }

            // Same handling as the primary-name match, but the message names the Latin name and
            // adds the instruction about the existing entry's "selectable" property.
            if (latinNameCheckResult.TryGetValue(currentModel, out string existing_latin_name))
            {
                message = string.Format(Catalog.GetString("Substance '{0}' already exists in classifier '{2}'. Please note the entry with the primary name '{1}'. Before adding/activating this substance, you have to deactivate the \"selectable\" property of the existing substance."),
                                        substance.PrimaryLatinName,
                                        existing_latin_name,
                                        currentModel);

                MessageViewModel mvm = new(this.control, ERROR_MESSAGE_TITLE, message);

                this.SubNotificationManager.AddDialogViewModel(mvm);

                this.ShowAddSubstance();

                if (refresh_filter)
                {
                    this.FilterItems();
                }

                return false;
            }

            // falls der Stoff bereits in einer anderen Profiles enthalten ist, frag nach, ob der Stoff trotzdem hinzugefügt werden soll.
            if (primaryNameCheckResult.Count > 0 || latinNameCheckResult.Count > 0)
            {
                // Connects the QuestionViewModel callback to this async method, which stays
                // suspended until the callback sets the result. TrySetResult ignores any call
                // after the first instead of throwing.
                TaskCompletionSource<bool> tcs = new();

                // The primary name is named when it had any match, and the Latin name otherwise.
                string substance_name = primaryNameCheckResult.Count > 0 ? substance.PrimaryDefaultName : substance.PrimaryLatinName;

                message = string.Format(Catalog.GetString("Substance '{0}' already exists as NIR measurable substance. Do you want to add/activate this substance anyway? Press the YES button to continue."), substance_name);

                QuestionViewModel qvm = new(ERROR_MESSAGE_TITLE,
                                            message,
                                            string.Empty,
                                            this.control,
                                            null,
                                            result => tcs.TrySetResult(result)); // true if yes

                this.SubNotificationManager.AddDialogViewModel(qvm);

                return await tcs.Task;
            }

            return true;
        }

        /// <summary>
        /// Flattens every substance of every classification in the selected profile into Substance
        /// objects. The full list is cleared and refilled, then the filtered view is rebuilt.
        /// </summary>
        private void UpdateSubstanceList()
        {
            if (this.CurrentProfile == null || this.CurrentProfile == string.Empty)
            {
                return;
            }

            var classifiers = this.CurrentProfile == this.control.ProfileManager.CurrentProfile.Name
                ? this.control.ProfileManager.CurrentProfile.ModelExtension.ModelClass.Classifications
                : this.control.ProfileManager.AllProfiles[this.CurrentProfile].ModelExtension.ModelClass.Classifications;

            this.CompletedAdditionalSubstances.Clear();

            foreach (Substance substance in classifiers.SelectMany(classification => classification.Substances.Select(Substance.FromIIdentSubstance)))
            {
                // An empty Latin name is replaced with the NOT_AVAILABLE marker, so the row shows
                // the marker and FilterItems compares against it.
                if (string.IsNullOrEmpty(substance.PrimaryLatinName))
                {
                    substance.PrimaryLatinName = IdentSubstance.NOT_AVAILABLE;
                }

                if (substance.Classification != null)
                {
                    // User-defined classifications are shown gray and all others red. Substances
                    // without a classification keep their default colour.
                    substance.MeasurebilityCategoryColor = substance.Classification.IsUserDefined ? Brushes.Gray : Brushes.Red;
                }

                // Lets visibility toggles made on the displayed copies reach the model's
                // IdentSubstance objects.
                substance.PropertyChanged += this.Substance_PropertyChanged;

                CompletedAdditionalSubstances.Add(substance);
            }

            this.FilterItems();

            return;
        }

        /// <summary>
        /// Reacts only to IsVisible and only when the sender also implements IIdentSubstance. Each
        /// classification of the selected profile has the first substance with the same primary
        /// name set to the new visibility. For example, if two classifications both contain that
        /// name, each one gets one update.
        /// </summary>
        private void Substance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(sender is Substance changed_substance))
            {
                return;
            }
            else if (e.PropertyName == "IsVisible")
            {
                if (sender is IIdentSubstance changed_ident_subs)
                {
                    if (this.CurrentProfile == null || this.CurrentProfile == string.Empty)
                    {
                        return;
                    }

                    var classifiers = this.CurrentProfile == this.control.ProfileManager.CurrentProfile.Name
                        ? this.control.ProfileManager.CurrentProfile.ModelExtension.ModelClass.Classifications
                        : this.control.ProfileManager.AllProfiles[this.CurrentProfile].ModelExtension.ModelClass.Classifications;

                    foreach (IdentClassification classification in classifiers)
                    {
                        foreach (IdentSubstance original in from original in classification.Substances
                                                            where original.PrimaryDefaultName == changed_ident_subs.PrimaryDefaultName
                                                            select original)
                        {
                            original.IsVisible = changed_ident_subs.IsVisible;
                            // Stops after the first match within this classification only, so the
                            // outer loop still visits the remaining classifications.
                            break;
                        }
                    }
                }
            }
        }

        #endregion Methods

        #region RelayCommands

        /// <summary>
        /// Clears the flag that ShowAddSubstance sets. AddSubstance calls it after a successful
        /// insert.
        /// </summary>
        [RelayCommand]
        public void HideAddSubstance()
        {
            this.CanAddSubstance = false;
        }

        /// <summary>
        /// Every call opens a new add dialog with AddSubstance as its callback and the current
        /// filter text passed along. This is how failed checks in AddSubstance reopen the input.
        /// </summary>
        [RelayCommand]
        public void ShowAddSubstance()
        {
            Func<string, string, Task> validate = this.AddSubstance;
            this.SubNotificationManager.AddDialogViewModel(new AddAdditionalSubstanceViewModel(validate, control, this.FilterText, string.Empty));

            this.CanAddSubstance = true;
        }

        /// <summary>
        /// Saves the current profile's model extension before calling Unstash, which pairs with the
        /// Stash call in the constructor. It then confirms and asks the control to close the
        /// dialog.
        /// </summary>
        [RelayCommand]
        public void CloseAdditionalSubstanceDialog()
        {
            this.control.ProfileManager.CurrentProfile.SaveModelExtension();

            this.control.ProfileManager.Unstash();

            this.Confirm();

            this.control.CloseAdditionalSubstancesDialog();
        }

        #endregion RelayCommands

        /// <summary>
        /// A null, empty or whitespace-only filter shows every substance. Otherwise an item is kept
        /// when either name contains the text, ignoring case. For example, the filter "acid" keeps
        /// an entry whose Latin name contains "Acidum".
        /// </summary>
        private void FilterItems()
        {
            this.FilteredAdditionalSubstances.Clear();

            IEnumerable<Substance> filtered_substances =
            !string.IsNullOrWhiteSpace(this.FilterText)
                ? this.CompletedAdditionalSubstances.Where(item =>
                    item.PrimaryDefaultName.Contains(this.FilterText, StringComparison.OrdinalIgnoreCase) ||
                    item.PrimaryLatinName.Contains(this.FilterText, StringComparison.OrdinalIgnoreCase))
                : this.CompletedAdditionalSubstances;

            // AddRange comes from DynamicData's collection extensions and appends the chosen items
            // after the Clear above.
            this.FilteredAdditionalSubstances.AddRange(filtered_substances);
        }
    }
}
