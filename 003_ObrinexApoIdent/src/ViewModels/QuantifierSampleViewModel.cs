/*
 * Mirrors the specimen entries held by an AppControl into a QuantifierSample for the sample
 * section of the GUI, and keeps three kinds of state in step: per-field error flags, enable flags
 * and field values. The constructor fills all three once and then subscribes Update to the
 * control's UpdateGuiNeeded event, which picks the refresh steps from the flags in
 * UpdateArgs.Specimen. Error flags and values come from SpecimenManager, while enable flags
 * combine GlobalStates, SubstanceManager, MeasurementManager and ProtocolManager. Value refreshes
 * run with Sample.IsInit set to true.
 */
using System;
using System.Collections.ObjectModel;
using Avalonia.Collections;
using Avalonia.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using DynamicData;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Obrinex.Unix;
using Obrinex.ApoIdent.Models;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.SectionManager;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Common.I18n;
using Obrinex.ApoIdentCore.SectionManager.Measurement;
using Obrinex.ApoIdentCore.SectionManager.Specimen;
using Obrinex.ApoIdentCore.SectionManager.Substance;
using SubstanceSelection = Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.Spectroscopy;
using DynamicData.Binding;
using Avalonia.Threading;

namespace Obrinex.ApoIdent.ViewModels;

public partial class QuantifierSampleViewModel : ObservableValidator
{
    /// <summary>
    /// Assigned only in the constructor; every refresh method reads from it.
    /// </summary>
    private AppControl control;

    [ObservableProperty]
    private bool isSampleViewEnabled;

    [ObservableProperty]
    private QuantifierSample sample;

    [ObservableProperty]
    private bool isDachRegion;

    [ObservableProperty]
    private bool allSampleFieldsVisible;

    [ObservableProperty]
    private bool isThcEnabled;

    [ObservableProperty]
    private bool isCbdEnabled;

    [ObservableProperty]
    private bool isVarietyEnabled;


    /// <summary>
    /// Filled once in the constructor from GuiSettings.ProducerCompletion; Update does not refill
    /// it.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<string> producerEntries = [];
	
    /// <summary>
    /// Sample and control must both be set before the Update and Validate calls below, since those
    /// read both. Validation runs twice, the second time after the region flags are set.
    /// </summary>
    public QuantifierSampleViewModel(AppControl control)
    {
        Sample = new(control);
        this.control = control;

        UpdateSampleSectionControls();

        ProducerEntries.Clear();
        // The completion list is rebuilt for the current catalog language before it is copied into
        // ProducerEntries.
        this.control.GuiSettings.UpdateProducerCompletion(CatalogLocale.LanguageName);
        ProducerEntries.AddRange(this.control.GuiSettings.ProducerCompletion);

        ValidateSampleSection();
        UpdateSampleSectionValues();

        this.control.UpdateGuiNeeded += Update;
				
        IsDachRegion = this.control.ProfileManager.IsGermanProtocolRegion;
        // Fields beyond the common set are shown only when Switzerland is not a supported report
        // country.
        AllSampleFieldsVisible = !this.control.ProfileManager.IsSupportedCountry(ReportCountryType.Switzerland);

        ValidateSampleSection();
    }
	
    public void Update(UpdateArgs args)
    {
        UpdateSampleSection(args);
    }
	
    /// <summary>
    /// Each flag is tested on its own, so one call can run several steps; Sensitives|SetValues, for
    /// example, refreshes controls and then values. With All the three steps run again in validate,
    /// controls, values order.
    /// </summary>
    private void UpdateSampleSection(UpdateArgs update_arg)
    {
        if(update_arg.Specimen.HasFlag(UpdateCategory.Sensitives))
        {
            UpdateSampleSectionControls();
        }

        if(update_arg.Specimen.HasFlag(UpdateCategory.ValidStates))
        {
            ValidateSampleSection();
        }

        if(update_arg.Specimen.HasFlag(UpdateCategory.SetValues))
        {
            UpdateSampleSectionValues();
        }

        if(update_arg.Specimen.HasFlag(UpdateCategory.All))
        {
            ValidateSampleSection();
            UpdateSampleSectionControls();
            UpdateSampleSectionValues();
        }
    }

    private void ValidateSampleSection()
    {
        Sample.ThcHasError = !control.SpecimenManager.THC.IsEntryValid;
        Sample.CbdHasError = !control.SpecimenManager.CBD.IsEntryValid;
        Sample.VarietyHasError = !control.SpecimenManager.Variety.IsEntryValid;
        
        // With a ThirdParty substance selection the substance-dependent fields count as valid: an
        // invalid batch gives !(false || true), so BatchHasError is false. THC, CBD and Variety
        // are not exempted.
        bool is_entry_substance_disabled = control.SubstanceManager.SubstancesCatalog.SelectionType == SubstanceSelection.SubstanceSelectionType.ThirdParty;
        Sample.CasNumberHasError = !(control.SpecimenManager.CasNumber.IsEntryValid || is_entry_substance_disabled);
        Sample.ManufacturerHasError = !(control.SpecimenManager.Producer.IsEntryValid || is_entry_substance_disabled);
        Sample.BatchHasError = !(control.SpecimenManager.Batch.IsEntryValid || is_entry_substance_disabled);
        Sample.PriceHasError = !(control.SpecimenManager.Price.IsEntryValid || is_entry_substance_disabled);
        // ReferenceQuantity and GracePeriod each yield two flags, one for the unit and one for the
        // value.
        Sample.ReferenceUnitHasError = !(control.SpecimenManager.ReferenceQuantity.IsQuantityUnitValid || is_entry_substance_disabled);
        Sample.ReferenceQuantityHasError = !(control.SpecimenManager.ReferenceQuantity.IsQuantityValueValid || is_entry_substance_disabled);
        Sample.ShelfLifeHasError = !(control.SpecimenManager.GracePeriod.IsQuantityValueValid || is_entry_substance_disabled);
        Sample.ShelfLifeUnitHasError = !(control.SpecimenManager.GracePeriod.IsQuantityUnitValid || is_entry_substance_disabled);
        Sample.CorrectionFactorHasError = !(control.SpecimenManager.CorrectionFactor.IsEntryValid || is_entry_substance_disabled);
        Sample.ExpirationDateHasError = !(control.SpecimenManager.ExpirationDate.IsEntryValid || is_entry_substance_disabled);
    }
	

    private bool HasVisibleSubstances
	{
		get
		{
			// True after a successful connection; otherwise only when there is non-measurable data
			// and the current profile has visible substances, with a null ProfileManager or
			// profile giving false.
			return control.GlobalStates.ConnectionSuccess || (control.GlobalStates.HasNotMeasurableData && (control.ProfileManager?.CurrentProfile?.HasVisibleSubstances ?? false));
		}
	}
    private void UpdateSampleSectionControls()
    {
        // All five conditions must hold for the section to be enabled.
        bool is_sample_view_enabled = !control.GlobalStates.QuitRequested
                                      && HasVisibleSubstances
                                      && control.SubstanceManager.IsComplete
                                      && !control.GlobalStates.Busy
                                      && !control.MeasurementManager.IsReferencing;
		
        bool has_no_exchange = !control.ProtocolManager.DataExchangeSuccess;
        
        // THC, CBD and Variety also need that no data exchange has succeeded, but they are set
        // before the ThirdParty check and so stay enabled under that selection.
        IsThcEnabled     = is_sample_view_enabled && has_no_exchange;
		IsCbdEnabled     = is_sample_view_enabled && has_no_exchange;
		IsVarietyEnabled = is_sample_view_enabled && has_no_exchange;
		
        // Only the main section flag is turned off for a ThirdParty selection.
        is_sample_view_enabled &= control.SubstanceManager.SubstancesCatalog.SelectionType !=
                                  SubstanceSelection.SubstanceSelectionType.ThirdParty;
        IsSampleViewEnabled = is_sample_view_enabled;
    }
    private void UpdateSampleSectionValues()
    {
        // All field assignments below happen while IsInit is true; it is reset at the end.
        Sample.IsInit = true;
		
        // Sorts the shared completion list in place.
        control.GuiSettings.ProducerCompletion.Sort();

        // Null string entries become empty strings; units and dates are passed on as returned.
        Sample.CasNumber = control.SpecimenManager.CasNumber.GetEntryValue() ?? string.Empty;
        Sample.Manufacturer = control.SpecimenManager.Producer.GetEntryValue() ?? string.Empty;
        Sample.BatchNumber = control.SpecimenManager.Batch.GetEntryValue() ?? string.Empty;
		
		Sample.ReferenceQuantity = control.SpecimenManager.ReferenceQuantity.GetEntryValue().QuantityValue ?? string.Empty;
		Sample.ReferenceUnit     = control.SpecimenManager.ReferenceQuantity.GetEntryValue().QuatityUnit;
		
        Sample.Supplier = control.SpecimenManager.Distributor.GetEntryValue() ?? string.Empty;
        Sample.Price = control.SpecimenManager.Price.GetEntryValue() ?? string.Empty;
		
		Sample.ExpirationDate = control.SpecimenManager.ExpirationDate.GetEntryValue();
		
		Sample.ShelfLife     = control.SpecimenManager.GracePeriod.GetEntryValue().GracePeriodValue ?? string.Empty;
		Sample.ShelfLifeUnit = control.SpecimenManager.GracePeriod.GetEntryValue().GracePeriodUnit;
        Sample.Supplier = control.SpecimenManager.Distributor.GetEntryValue() ?? string.Empty;
        Sample.CorrectionFactor = control.SpecimenManager.CorrectionFactor.GetEntryValue() ?? string.Empty;
        Sample.DeliveryDate = control.SpecimenManager.DeliveryDate.GetEntryValue();
        
		Sample.Thc = control.SpecimenManager.THC.GetEntryValue() ?? string.Empty;
		Sample.Cbd = control.SpecimenManager.CBD.GetEntryValue() ?? string.Empty;
		Sample.Variety = control.SpecimenManager.Variety.GetEntryValue() ?? string.Empty;
		
		// The THC message takes precedence: CBD's message is used only when THC's is null or
		// empty, so with both set only the THC text is shown.
		var error_message = control.SpecimenManager.THC.ErrorMessage;
		if(string.IsNullOrEmpty(control.SpecimenManager.THC.ErrorMessage))
		{
			error_message = control.SpecimenManager.CBD.ErrorMessage;
		}

        // A message is built and shown on a value refresh, including the one run from the
        // constructor, only when one of the error messages is not empty.
        if(!string.IsNullOrEmpty(error_message))
        {
            // The message box gets the localized "Information" title and the chosen error text.
            var message = new MessageViewModel(control
                                              ,Catalog.GetString("Information")
                                              ,error_message
                                              );
            message.Show();
        }
        
        Sample.IsInit = false;
    }
}
