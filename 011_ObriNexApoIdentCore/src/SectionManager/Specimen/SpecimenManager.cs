/*
 * Manages the specimen section. It owns one typed input field per specimen attribute, tracks
 * whether all of them are valid, and fills them from a selected substance, third-party exchange
 * data or test report data. The constructor gathers every public IInputField property into
 * AllFields, which the event wiring, reset and completeness check all iterate.
 * UpdateAfterSubstanceSelection and Reset write fields with FireEvent off, set which fields are
 * visible, then recompute IsComplete once. IsComplete raises CompleteStateChanged only when its
 * value actually changes.
 */
using System.Collections.Generic;
using Obrinex.AnalysisModule;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Internationalization;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.SectionManager.Specimen.Fields;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.ApoIdentCore.SoftwareDevelopment.Spectra;
using Obrinex.ApoIdentCore.SoftwareDevelopment;
using Obrinex.Unix;
using System;
using System.Linq;
using System.Reflection;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen
{
    public class SpecimenManager : ISectionManager
    {
        #region Events

        public event EventHandler CompleteStateChanged;

        #endregion Events

        #region Properties

        /// <summary>
        /// Filled once by the constructor's reflection pass; fields not exposed as public
        /// IInputField properties are not included.
        /// </summary>
        public List<IInputField> AllFields { get; set; } = new();

        public ProducerField Producer { get; private set; } = new();

        public BatchField Batch { get; private set; } = new();

        /// <summary>
        /// Created in the constructor rather than by an initializer because it needs the
        /// ProfileManager.
        /// </summary>
        public CasNumberField CasNumber { get; private set; }

        public ReferenceQuantityField ReferenceQuantity { get; private set; } = new();

        public DistributorField Distributor { get; set; } = new();

        public PriceField Price { get; private set; } = new();

        public ExpirationDateField ExpirationDate { get; private set; } = new();

        public GracePeriodField GracePeriod { get; private set; } = new();

        public CorrectionFactorField CorrectionFactor { get; private set; } = new();

        public DeliveryDateField DeliveryDate { get; private set; } = new();

        public THCField THC { get; private set; } = new();

        public CBDField CBD { get; private set; } = new();

        public VarietyField Variety { get; private set; } = new();

        /// <summary>
        /// The setter returns early on an unchanged value, so CompleteStateChanged fires only on a
        /// change between complete and incomplete.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                return is_complete;
            }

            private set
            {
                if (is_complete == value)
                    return;

                is_complete = value;

                CompleteStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private bool is_complete;

        #endregion Properties

        #region ISectionManager implementation

        public bool IsActive { get; set; }

        #endregion ISectionManager implementation

        #region Fields

        /// <summary>
        /// When true, SetCompletedState treats the section as complete without looking at field
        /// validity.
        /// </summary>
        private bool IsThirdPartyDataExchange { get; set; }

        private ProfileManager ProfileManager { get; set; }

        private GlobalStates GlobalStates { get; set; }

        private DevelopmentSupport DevelopmentSupport { get; set; }

        #endregion Fields

        #region Constructors

        public SpecimenManager(ProfileManager profile_manager, GlobalStates states, DevelopmentSupport development_support)
        {
            DevelopmentSupport = development_support;
            ProfileManager = profile_manager;
            GlobalStates = states;

            // Must run before the reflection loop below. Until then CasNumber is null, the cast
            // yields null, and the field would be left out of AllFields.
            CasNumber = new(ProfileManager);

            // GetProperties returns only public properties, so every public property whose current
            // value is an IInputField is collected. Values such as the list itself or IsComplete
            // fail the cast and are skipped.
            foreach (var pi in GetType().GetProperties())
            {
                var input_field = pi.GetValue(this) as IInputField;

                if (input_field != null)
                    AllFields.Add(input_field);
            }

            SetCurrency();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Each call adds two subscriptions per field, the caller's handler and a lambda that
        /// recomputes completeness, so calling it twice doubles both.
        /// </summary>
        public void SetValidStateChangedEvents(EventHandler handler)
        {
            foreach (var field in AllFields)
            {
                field.ValidStateChanged += handler;
                field.ValidStateChanged += (sender, e) => SetCompletedState();
            }
        }

        public void SetValueChangedEvents(EventHandler handler)
        {
            foreach (var field in AllFields)
            {
                field.ValueChanged += handler;
            }
        }

        public void SetGracePeriodPluralChangedEvent(EventHandler handler)
        {
            GracePeriod.PluralChanged += handler;
        }

        public void UpdateAfterSubstanceSelection(SubstancesCatalog substances_catalog)
        {
            {
                foreach (var field in AllFields)
                    field.FireEvent = false;

                // The section is active only when the model class has no SampleForm; a missing
                // model class or application also counts as no form.
                IsActive = substances_catalog?.ModelClass?.PlsnApplication?.SampleForm == null;

                if (substances_catalog.SelectionType != SubstanceSelectionType.ThirdParty)
                {
                    Producer.Entry = substances_catalog.ModelClass.DefaultSupplierName;

                    if (ProfileManager.CurrentProfile != null)
                        GracePeriod.Entry = ProfileManager.CurrentProfile.GracePeriod.CurrentValue.Clone();

                    IsThirdPartyDataExchange = false;
                }
                else
                {
                    // A missing expiry date is written as DateTime.MinValue in the current
                    // culture's short date format rather than left empty.
                    ExpirationDate.Entry = (substances_catalog.ExchangeData.ExpirationDate ?? DateTime.MinValue).ToString("d");
                    Batch.Entry = substances_catalog.ExchangeData.BatchNumber;
                    CasNumber.Entry = substances_catalog.ExchangeData.CasNumber;
                    Producer.Entry = substances_catalog.ExchangeData.Producer;

                    if (substances_catalog.ExchangeData.HasWeightCorrFactor)
                        CorrectionFactor.Entry = substances_catalog.ExchangeData.WeightCorrFactor;

                    IsThirdPartyDataExchange = true;
                }

                // Visibility is set after the values and before completeness is recomputed; in
                // test mode, the test data may then overwrite values.
                SetVisilibities(substances_catalog);

                SetTestSpecimenValues(substances_catalog);

                // Events come back on before SetCompletedState, which then sets IsComplete once
                // for the whole update.
                foreach (var field in AllFields)
                    field.FireEvent = true;

                SetCompletedState();
            }
        }

        public void Clear()
        {
            Reset();
        }

        /// <summary>
        /// Resets each field with its events off, one field at a time. Visibility falls back to the
        /// rule used without a catalog, and the third-party flag is cleared before completeness is
        /// recomputed. The section ends inactive.
        /// </summary>
        public void Reset()
        {
            foreach (var input in AllFields)
            {
                input.FireEvent = false;
                input.SetDefaultValue();
                input.FireEvent = true;
            }

            SetVisilibities();

            IsThirdPartyDataExchange = false;

            SetCompletedState();

            IsActive = false;
        }

        /// <summary>
        /// Uses the default report country unless a profile is loaded, then maps that country to
        /// the price field's currency.
        /// </summary>
        public void SetCurrency()
        {
            var report_country = I18n.GetDefaultReportCountry();

            if (ProfileManager.CurrentProfile != null)
                report_country = ProfileManager.CurrentProfile.ReportCountry;

            Price.Currency = I18n.GetCurrency(report_country);
        }

        /// <summary>
        /// Complete means no field in AllFields reports an invalid entry; with third-party data the
        /// section is complete regardless.
        /// </summary>
        private void SetCompletedState()
        {
            bool is_complete = true;

            if (!IsThirdPartyDataExchange)
                is_complete = !AllFields.Any(x => x.IsEntryValid == false);

            IsComplete = is_complete;
        }

        /// <summary>
        /// Without a catalog, the cannabis fields show only when the quantifier module is the only
        /// one available; with a catalog, they show for quantification analyses. Cannabis mode
        /// shows THC, CBD and variety and hides the correction factor, and the other mode does the
        /// reverse.
        /// </summary>
        private void SetVisilibities(SubstancesCatalog catalog = null)
        {
            bool is_cannabis = false;

            if (catalog == null)
            {
                // Only for unlock not for deposit
                if (GlobalStates.IsOnlyQuantifierModuleAvailable)
                    is_cannabis = true;
            }
            else
            {
                is_cannabis = catalog.AnalysisType == AnalysisType.Quantification;
            }

            if (is_cannabis)
            {
                THC.IsVisible = true;
                CBD.IsVisible = true;
                Variety.IsVisible = true;
                CorrectionFactor.IsVisible = false;
            }
            else
            {
                THC.IsVisible = false;
                CBD.IsVisible = false;
                Variety.IsVisible = false;
                CorrectionFactor.IsVisible = true;
            }
        }

        /// <summary>
        /// Runs only in test mode with the Report flag and a catalog whose model class has an Id.
        /// It then copies the stored report data for that model class into the fields, according to
        /// the report type.
        /// </summary>
        private void SetTestSpecimenValues(SubstancesCatalog substance_catalog)
        {
            if (!DevelopmentSupport.IsTestMode)
                return;

            if (!DevelopmentSupport.Mode.HasFlag(DevelopmentMode.Report))
                return;

            if (substance_catalog == null || substance_catalog.ModelClass?.Id == null)
                return;

            var analysis_id = DevelopmentSupport.GetReportData(substance_catalog.ModelClass.Id);

            if (analysis_id is IdentificationReoprtData reoprt_data)
            {
                CasNumber.Entry = reoprt_data.CasNumber;
                Batch.Entry = reoprt_data.BatchNumber;
                Producer.Entry = reoprt_data.Manufacturer;
                Distributor.Entry = reoprt_data.Supplier;
                CorrectionFactor.Entry = reoprt_data.WeighingCorrectionFactor;

                // Should be possible to enter a single digit, not padded by a zero, for the expiry date and delivery date
                // But fails because only accepts 2 digits for the dates
                // so specimen can't be deposited

                var locale = Common.I18n.CatalogLocale.GetLocaleType();

                // For the English US locale, a leading zero is added to single-digit months: if
                // the short date renders as 3/15/2024, the entry becomes 03/15/2024.
                if (reoprt_data.ExpiryDate.Month < 10 && locale == Common.I18n.CatalogLocale.LocaleType.EnglishUS)
                    ExpirationDate.Entry = "0" + reoprt_data.ExpiryDate.ToString("d");
                else
                    ExpirationDate.Entry = reoprt_data.ExpiryDate.ToString("d");

                ReferenceQuantity.Entry = reoprt_data.Quantity;
                GracePeriod.Entry = reoprt_data.GracePeriod;
                Price.Entry = reoprt_data.Price;

                if (reoprt_data.DeliveryDate.Month < 10 && locale == Common.I18n.CatalogLocale.LocaleType.EnglishUS)
                    DeliveryDate.Entry = "0" + reoprt_data.DeliveryDate.ToString("d");
                else
                    DeliveryDate.Entry = reoprt_data.DeliveryDate.ToString("d");
            }
            else if (analysis_id is CannabisReportData cannabis_report_data)
            {
                CasNumber.Entry = cannabis_report_data.CasNumber;
                Batch.Entry = cannabis_report_data.BatchNumber;
                Producer.Entry = cannabis_report_data.Manufacturer;
                Distributor.Entry = cannabis_report_data.Supplier;

                var locale = Common.I18n.CatalogLocale.GetLocaleType();

                // Uses a fixed month-first pattern for English US, so 5 March 2024 becomes
                // 03.05.2024, always ten characters with zero padding. Other locales use the
                // culture's short date.
                if (locale == Common.I18n.CatalogLocale.LocaleType.EnglishUS)
                    ExpirationDate.Entry = cannabis_report_data.ExpiryDate.ToString("MM.dd.yyyy");
                else
                    ExpirationDate.Entry = cannabis_report_data.ExpiryDate.ToString("d");

                ReferenceQuantity.Entry = cannabis_report_data.Quantity;
                GracePeriod.Entry = cannabis_report_data.GracePeriod;
                Price.Entry = cannabis_report_data.Price;

                if (locale == Common.I18n.CatalogLocale.LocaleType.EnglishUS)
                    DeliveryDate.Entry = cannabis_report_data.DeliveryDate.ToString("MM.dd.yyyy");
                else
                    DeliveryDate.Entry = cannabis_report_data.DeliveryDate.ToString("d");

                // Only cannabis report data fills THC, CBD and variety; identification data fills
                // the correction factor instead.
                THC.Entry = cannabis_report_data.THC;
                CBD.Entry = cannabis_report_data.CBD;
                Variety.Entry = cannabis_report_data.Variety;
            }
        }

        #endregion Methods
    }
}
