/*
 * Mirrors the specimen section of the shared AppControl into a bindable Sample object and a few
 * view flags. The constructor fills the producer autocomplete entries and the region flags once.
 * It then runs the three setters for error states, enablement and values, and only then subscribes
 * to UpdateGuiNeeded. After that, Update sends each change notification to those same setters
 * according to the flags in its Specimen category. The managers are only read and Sample is only
 * written.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DynamicData;
using Obrinex.ApoIdent.Models;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.GuiControl;
using System.Collections.ObjectModel;

namespace Obrinex.ApoIdent.ViewModels
{
    public partial class IdentifierSampleViewModel : ObservableValidator
    {
        /// <summary>
        /// Shared application state that every setter reads; it is assigned in the constructor.
        /// </summary>
        private readonly AppControl control;

        #region Observable Properties

        /// <summary>
        /// Producer autocomplete list, filled once in the constructor after GuiSettings refreshes
        /// its completion list for the current catalog language.
        /// </summary>
        [ObservableProperty] private ObservableCollection<string> producerEntries = [];
        [ObservableProperty] private bool isSampleViewEnabled;
        [ObservableProperty] private bool isDachRegion;
        /// <summary>
        /// False when Switzerland is among the supported report countries, true otherwise.
        /// </summary>
        [ObservableProperty] private bool allSampleFieldsVisible;

        [ObservableProperty]
        private Sample sample;

        #endregion

        public IdentifierSampleViewModel(AppControl control)
        {
            Sample = new Sample(control);
            this.control = control;
            // SetSpecimenSensitives reads control, which is why the field is assigned on the line
            // above before this call.
            SetSpecimenSensitives();
            ProducerEntries.Clear();
            this.control.GuiSettings.UpdateProducerCompletion(Common.I18n.CatalogLocale.LanguageName);
            ProducerEntries.AddRange(this.control.GuiSettings.ProducerCompletion);
            IsDachRegion = this.control.ProfileManager.IsGermanProtocolRegion;
            AllSampleFieldsVisible = !this.control.ProfileManager.IsSupportedCountry(ApoIdentCommon.ApoConfig.Enums.ReportCountryType.Switzerland);

            SetSpecimenValids();
            SetSpecimenValues();
            // Subscribing last means no notification can reach the setters before the initial
            // state above is in place.
            this.control.UpdateGuiNeeded += Update;
        }
        public void Update(UpdateArgs args)
        {
            // Notifications whose Specimen category is None are ignored.
            if (args.Specimen != UpdateCategory.None)
            {
                UpdateSpecimenSection(args);
            }
        }

        private void UpdateSpecimenSection(UpdateArgs update_arg)
        {
            if (update_arg.Specimen.HasFlag(UpdateCategory.Sensitives))
            {
                SetSpecimenSensitives();
            }

            if (update_arg.Specimen.HasFlag(UpdateCategory.ValidStates))
            {
                SetSpecimenValids();
            }

            if (update_arg.Specimen.HasFlag(UpdateCategory.SetValues))
            {
                SetSpecimenValues();
            }

            // All reruns every setter in the order valids, sensitives, values, even if some of
            // them already ran for their own flags above.
            if (update_arg.Specimen.HasFlag(UpdateCategory.All))
            {
                SetSpecimenValids();
                SetSpecimenSensitives();
                SetSpecimenValues();
            }
        }

        private void SetSpecimenValids()
        {
            // A third-party substance selection suppresses every field error below. Each HasError
            // is the negation of (entry valid OR third party), so an invalid batch with a
            // third-party selection gives BatchHasError false.
            var refer_substance = control.SubstanceManager.SubstancesCatalog.SelectionType ==
                ApoIdentCore.SectionManager.Substance.SubstanceSelection.SubstanceSelectionType.ThirdParty;

            Sample.CasNumberHasError = !(control.SpecimenManager.CasNumber.IsEntryValid || refer_substance);
            Sample.ManufacturerHasError = !(control.SpecimenManager.Producer.IsEntryValid || refer_substance);
            Sample.BatchHasError = !(control.SpecimenManager.Batch.IsEntryValid || refer_substance);
            Sample.PriceHasError = !(control.SpecimenManager.Price.IsEntryValid || refer_substance);
            Sample.ReferenceUnitHasError = !(control.SpecimenManager.ReferenceQuantity.IsQuantityUnitValid || refer_substance);
            Sample.ReferenceQuantityHasError = !(control.SpecimenManager.ReferenceQuantity.IsQuantityValueValid || refer_substance);
            Sample.ShelfLifeHasError = !(control.SpecimenManager.GracePeriod.IsQuantityValueValid || refer_substance);
            Sample.ShelfLifeUnitHasError = !(control.SpecimenManager.GracePeriod.IsQuantityUnitValid || refer_substance);
            Sample.CorrectionFactorHasError = !(control.SpecimenManager.CorrectionFactor.IsEntryValid || refer_substance);
            Sample.DeliveryDateHasError = !(control.SpecimenManager.DeliveryDate.IsEntryValid || refer_substance);
            // The delivery date message is copied even when the field has no error or a
            // third-party substance is selected.
            Sample.DeliveryDateErrorMessage = control.SpecimenManager.DeliveryDate.ErrorMessage;
            Sample.ExpirationDateHasError = !(control.SpecimenManager.ExpirationDate.IsEntryValid || refer_substance);
        }

        /// <summary>
        /// True after a successful connection. Otherwise it needs not-measurable data and a current
        /// profile reporting visible substances; a null ProfileManager or CurrentProfile makes that
        /// branch false.
        /// </summary>
        private bool HasVisibleSubstances => control.GlobalStates.ConnectionSuccess || (control.GlobalStates.HasNotMeasurableData && control.ProfileManager?.CurrentProfile?.HasVisibleSubstances == true);

        private void SetSpecimenSensitives()
        {
            // All of these must hold: no quit pending, visible substances, a complete substance
            // section, not busy and not referencing. A third-party selection then disables the
            // view regardless.
            var sensitive = !control.GlobalStates.QuitRequested && HasVisibleSubstances && control.SubstanceManager.IsComplete && !control.GlobalStates.Busy && !control.MeasurementManager.IsReferencing;
            sensitive &= control.SubstanceManager.SubstancesCatalog.SelectionType != ApoIdentCore.SectionManager.Substance.SubstanceSelection.SubstanceSelectionType.ThirdParty;
            IsSampleViewEnabled = sensitive;
        }

        private void SetSpecimenValues()
        {
            // IsInit is true only while the manager values below are copied into Sample, and it is
            // cleared afterwards.
            Sample.IsInit = true;
            control.GuiSettings.ProducerCompletion.Sort();
            // Null entry values become empty strings, while dates and units are passed through as
            // returned.
            Sample.CasNumber = control.SpecimenManager.CasNumber.GetEntryValue() ?? string.Empty;
            Sample.Manufacturer = control.SpecimenManager.Producer.GetEntryValue() ?? string.Empty;
            Sample.BatchNumber = control.SpecimenManager.Batch.GetEntryValue() ?? string.Empty;
            Sample.ReferenceQuantity = control.SpecimenManager.ReferenceQuantity.GetEntryValue().QuantityValue ?? string.Empty;
            Sample.ReferenceUnit = control.SpecimenManager.ReferenceQuantity.GetEntryValue().QuatityUnit;
            Sample.Supplier = control.SpecimenManager.Distributor.GetEntryValue() ?? string.Empty;
            Sample.Price = control.SpecimenManager.Price.GetEntryValue() ?? string.Empty;
            Sample.ExpirationDate = control.SpecimenManager.ExpirationDate.GetEntryValue();
            Sample.ShelfLife = control.SpecimenManager.GracePeriod.GetEntryValue().GracePeriodValue ?? string.Empty;
            Sample.ShelfLifeUnit = control.SpecimenManager.GracePeriod.GetEntryValue().GracePeriodUnit;
            Sample.Supplier = control.SpecimenManager.Distributor.GetEntryValue() ?? string.Empty;
            Sample.CorrectionFactor = control.SpecimenManager.CorrectionFactor.GetEntryValue() ?? string.Empty;
            Sample.DeliveryDate = control.SpecimenManager.DeliveryDate.GetEntryValue();
            Sample.IsInit = false;
        }

    }
}
