/*
 * Mirrors the pharmacy settings held by AppControl into bindable properties: the operator name
 * with its completion list, the profile names with the selected profile, and the enabled and error
 * flags. The constructor sets up the profile combo and operator entry once, and Update then
 * refreshes parts of this state according to the flags it receives. The
 * is_pharmacy_manager_initializing flag marks CurrentProfile changes made by code, so that only
 * user selections reach OnCurrentProfileChanging and switch the profile. That switch may first
 * ask, through a dialog, whether unsaved report changes should be saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using DynamicData;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.ApoIdentCore.SectionManager.Pharmacy;
using Obrinex.ApoIdentCore.SectionManager.Substance;
using Obrinex.GuiExtensions.Dialog;
using Obrinex.Unix;
using Microsoft.Extensions.DependencyInjection;
using SubstanceSelectionType = Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection.SubstanceSelectionType;

namespace Obrinex.ApoIdent.ViewModels;

public partial class PharmacyViewModel : ObservableValidator
{
    public PharmacyViewModel(AppControl control, MainSessionViewModel main_session_view_model, NotificationManager notification_manager)
    {
        this.control = control;
        this.MainSessionViewModel = main_session_view_model;
        notificationManager = notification_manager;
        InitPharmacyManager(App.ServiceProvider.GetRequiredService<ApoIdentCoreAccessService>().GetProfiles());
        SetPharmacyOperatorEntry();
    }


    void InitPharmacyManager(ProfileManager profiles)
    {
        // Only the first call assigns the manager. The guard flag is raised while the combo is
        // filled and selected, so setting CurrentProfile here does not trigger a profile change.
        if(PharmacyManager != null)
            return;
        is_pharmacy_manager_initializing = true;
        PharmacyManager = control.PharmacyManager;
        SetPharmacyProfileCombo();
        SetPharmacyProfileComboIndex();
        is_pharmacy_manager_initializing = false;
    }

    void SetPharmacyOperatorEntry()
    {
        if(control == null)
            return;
        try
        {
            // The completion list is always modified on the UI thread. Invoke runs the same code
            // synchronously when called from another thread.
            if(Dispatcher.UIThread.CheckAccess())
            {
                OperatorNameEntries.Clear();
                OperatorNameEntries.AddRange(control.GuiSettings.UserCompletion.Order());
            }
            else
            {
                Dispatcher.UIThread.Invoke(() =>
                {
                    OperatorNameEntries.Clear();
                    OperatorNameEntries.AddRange(control.GuiSettings.UserCompletion.Order());
                });
            }
            // Assigning OperatorName runs OnOperatorNameChanged, which passes the value back to
            // control. A null entry becomes an empty string.
            OperatorName = control.PharmacyManager.Operator.GetEntryValue() ?? "";
        }
        catch(TaskCanceledException e)
        {
            // A cancelled dispatcher call is only logged, and OperatorName is then left unchanged.
            Console.WriteLine(e);
        }
    }

    public void Update(UpdateArgs update_arg)
    {
        // The flags are tested independently, so one call can run several refreshes in this order.
        if(update_arg.Pharmacy.HasFlag(UpdateCategory.ValidStates))
            SetPharmacyValids();
        if(update_arg.Pharmacy.HasFlag(UpdateCategory.Sensitives))
            SetPharmacyViewState();
        if(update_arg.Pharmacy.HasFlag(UpdateCategory.ReloadValues))
        {
            // Clears the guard, so profile selections after a reload are handled as user changes
            // again.
            is_pharmacy_manager_initializing = false;
            SetPharmacyProfileCombo();
        }
        if(update_arg.Pharmacy.HasFlag(UpdateCategory.SetValues))
        {
            SetPharmacyProfileComboIndex();
            SetPharmacyOperatorEntry();
        }
    }

    void SetPharmacyValids()
    {
        // The error is shown only while a substance selection exists, even if the operator entry
        // is invalid.
        OperatorNameHasError = !control.PharmacyManager.Operator.IsEntryValid && control.SubstanceManager.SubstancesCatalog.SelectionType != SubstanceSelectionType.None;
    }

    void SetPharmacyViewState()
    {
        // If the connection failed and there is no not-measurable data, HasSubstances is false and
        // both controls are disabled.
        bool not_busy = !control.GlobalStates.QuitRequested && !control.GlobalStates.Busy && HasSubstances && !control.MeasurementManager.IsReferencing;

        not_busy &= control.SubstanceManager.SubstancesCatalog.SelectionType != SubstanceSelectionType.None;

        // With a single profile there is nothing to choose, so the combo stays disabled.
        IsPharmacyProfileComboBoxEnabled = control.ProfileManager.AllProfiles.Count > 1 && not_busy;
        IsOperatorNameAutoCompleteBoxEnabled = not_busy && HasVisibleSubstances;
    }

    /// <summary>
    /// When connected this is true. Otherwise it needs not-measurable data and a current profile
    /// with visible substances. A missing profile counts as false.
    /// </summary>
    bool HasVisibleSubstances => !control.GlobalStates.ConnectionSuccess
        ? control.GlobalStates.HasNotMeasurableData && (control.ProfileManager?.CurrentProfile?.HasVisibleSubstances ?? false)
        : true;


    bool HasSubstances => control.GlobalStates.ConnectionSuccess || control.GlobalStates.HasNotMeasurableData;

    void SetPharmacyProfileComboIndex()
    {
        // Returns when there is no current profile or the name already matches. The guard keeps
        // the assignment from being taken as a user selection.
        if(PharmacyManager.ProfileManager.CurrentProfile == null)
            return;
        if(CurrentProfile == PharmacyManager.ProfileManager.CurrentProfile.Name)
            return;
        is_pharmacy_manager_initializing = true;
        CurrentProfile = PharmacyManager.ProfileManager.CurrentProfile.Name;
        is_pharmacy_manager_initializing = false;
    }

    void SetPharmacyProfileCombo()
    {
        // The list is rebuilt only when the count differs or a name is missing. For example, the
        // same names in another order keep the existing collection.
        List<ProfileSettings> source = control.ProfileManager.AllProfiles.Values.ToList();

        // no updateings necessary ?
        if(source.Count == Profiles.Count && source.All(profile => Profiles.Any(p => p == profile.Name)))
            return;
        // Replacing the collection raises a change for Profiles instead of mutating the bound
        // list.
        Profiles = new ObservableCollection<string>(source.Select(profile => profile.Name));
    }

    /// <summary>
    /// An empty or whitespace value fails with an empty message. A valid OperatorName is forwarded
    /// to control, and any other property name throws.
    /// </summary>
    public static ValidationResult ValidateSelectedText(string value, ValidationContext context)
    {
        if(value == null || string.IsNullOrWhiteSpace(value))
            return new ValidationResult("");
        if(context.DisplayName == "OperatorName")
            ((PharmacyViewModel)context.ObjectInstance).control.SetOperatorName(value);
        else
            throw new NotImplementedException("Sample.ValidateSelectedText: " + context.DisplayName);
        return ValidationResult.Success;
    }

    [ObservableProperty] bool operatorNameHasError;
    [ObservableProperty] PharmacyManager pharmacyManager;
    [ObservableProperty]
    public string userProfile = String.Empty;

    AppControl control;
    [ObservableProperty] MainSessionViewModel mainSessionViewModel;
    [ObservableProperty] NotificationManager notificationManager;
    bool is_pharmacy_manager_initializing;
    [ObservableProperty] 
    private string operatorName = string.Empty;
    [ObservableProperty] 
    private ObservableCollection<string> operatorNameEntries = new();
    [ObservableProperty] private ObservableCollection<string> profiles = [];
    [ObservableProperty] private string currentProfile = string.Empty;
    [ObservableProperty] bool isOperatorNameAutoCompleteBoxEnabled;
    [ObservableProperty] bool isPharmacyProfileComboBoxEnabled;
    [ObservableProperty] bool isOperatorAutoCompleteBoxFocused;

    // ReSharper disable once PartialMethodWithSinglePart
    partial void OnOperatorNameChanged(string oldValue, string newValue)
    {
        // Every change, including a code-driven one, is forwarded to control.
        control.SetOperatorName(newValue);
    }

    partial void OnCurrentProfileChanging(string oldValue, string newValue)
    {
        // The values are copied into locals that the dialog callbacks capture.
        string new_value = newValue;
        string old_value = oldValue;
        // Code-driven changes and reverts return here without switching profiles.
        if(is_pharmacy_manager_initializing)
            return;
        if(String.IsNullOrEmpty(new_value) || control.ProfileManager.CurrentProfile == null)
            return;
        // When a new task cannot start, the switch waits for the dialog. The first callback
        // performs the switch, and the second restores the old name under the guard, because the
        // new value is still assigned after this hook returns.
        if(!control.ProtocolManager.CanStartNewTask())
        {
            var args = new UpdateArgs()
            {
                DialogArgs =
                {
                    StandardDialogType = StandardDialogType.RemindSaveDialog, 
                    Message = global::Obrinex.Unix.Catalog.GetString("Last changes to the report have not been saved yet.\nDo you want to save them now?"),
                    Title = global::Obrinex.Unix.Catalog.GetString("Note about saving")
                }
            };
            NotificationManager.AddDialogViewModel(
                new RemindSavingViewModel(args, control, 
                    () =>
                    {
                        MainSessionViewModel.ClearSubstanceSearch();
                        control.ChangeProfile(new_value);
                    }, 
                    () =>
                    {
                        // reset the old value
                        is_pharmacy_manager_initializing = true;
                        CurrentProfile = old_value;
                        is_pharmacy_manager_initializing = false;
                    }), "");
            return;
        }
        
        // Without pending changes, the substance search is cleared before the profile changes.
        MainSessionViewModel.ClearSubstanceSearch();
        control.ChangeProfile(new_value);
    }
}
