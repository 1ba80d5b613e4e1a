/*
 * View model for a sample entry form. Each observable property's generated change hook forwards
 * the new value to the matching setter on the AppControl passed to the constructor. Some hooks
 * then read a validity flag back from SpecimenManager into the paired HasError property. The
 * static validators are hooks for the CustomValidation attribute and also push values to the
 * control. While IsInit is true, shelf-life changes are not forwarded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;

using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

using Obrinex.ApoIdentCommon.ApoConfig.Enums;

using CchsEnums = Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using InputField = Obrinex.ApoIdentCore.SectionManager.FieldDefinitions.InputField<string>;

namespace Obrinex.ApoIdent.Models
{
    public partial class Sample : ObservableValidator
    {
        public Sample(ApoIdentCore.AppControl control)
        {
            this.control   = control;
            // Uses the culture's short date pattern only when it is exactly 10 characters, so
            // "dd.MM.yyyy" gives "<dd.MM.yyyy>". A shorter pattern such as "M/d/yyyy" (8
            // characters) falls back to "<MM/dd/yyyy>".
            this.DateWatermark = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern.Length == 10 ? "<" + CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + ">" : "<MM/dd/yyyy>";
        }      

        /// <summary>
        /// When true, OnShelfLifeChanged and OnShelfLifeUnitChanged return at once, so loading
        /// values into the form does not write them back to the control.
        /// </summary>
        [ObservableProperty] private bool isInit = false;
        [ObservableProperty] [NotNull] private string? casNumber         = string.Empty;
        [ObservableProperty] private string dateWatermark;
        [ObservableProperty] private bool casNumberHasError = false;
        [ObservableProperty] [NotNull] private string? manufacturer      = string.Empty;
        [ObservableProperty] private bool manufacturerHasError = false;
        [ObservableProperty] [NotNull] private string? batchNumber       = string.Empty;
        [ObservableProperty] private bool batchHasError = false;

        [ObservableProperty] [NotNull] private string? referenceQuantity;
        [ObservableProperty] private bool referenceQuantityHasError = false;
        
        /// <summary>
        /// Holds every ReferenceQuantityTypes member in declaration order and is built once per
        /// instance as the choice list for ReferenceUnit.
        /// </summary>
        public List<ReferenceQuantityTypes> ReferenceUnitValues { get; } = Enum.GetValues(typeof(ReferenceQuantityTypes)).Cast<ReferenceQuantityTypes>().ToList();
        [ObservableProperty] private ReferenceQuantityTypes referenceUnit;
        
        [ObservableProperty] private bool referenceUnitHasError = false;
        [ObservableProperty][NotNull]   private string? supplier = string.Empty;
        [ObservableProperty] private bool supplierHasError = false;
        [ObservableProperty] [NotNull] private string? price;
        [ObservableProperty] private bool priceHasError = false;

        /// <summary>
        /// Reports "mandatory field" when this property is validated while null or empty.
        /// </summary>
        [Required(ErrorMessage="mandatory field")]
        [ObservableProperty][NotNull] private string? expirationDate;
        [ObservableProperty] private bool expirationDateHasError = false;
        
        [ObservableProperty][NotNull] private string? shelfLife;
        [ObservableProperty] private bool shelfLifeHasError = false;

        public List<GracePeriodTypes> ShelfLifeUnitValues { get; } = Enum.GetValues(typeof(GracePeriodTypes)).Cast<GracePeriodTypes>().ToList();
        [ObservableProperty]
        private GracePeriodTypes shelfLifeUnit;
        [ObservableProperty] private bool shelfLifeUnitHasError = false;

        protected ApoIdentCore.AppControl control;

        [ObservableProperty] [NotNull] private string? correctionFactor;
        [ObservableProperty] private bool correctionFactorHasError = false;

        [ObservableProperty][NotNull] private string? deliveryDate;
        [ObservableProperty] private bool deliveryDateHasError = false;
        [ObservableProperty] [NotNull] private string? deliveryDateErrorMessage;

        /// <summary>
        /// Validating IsShelfUnitValid runs ValidateSelectedIsSelfUnitValid, which acts on
        /// ShelfLifeUnit rather than on this flag's value.
        /// </summary>
        [CustomValidation(typeof(Sample), nameof(ValidateSelectedIsSelfUnitValid))]
        [ObservableProperty] private bool isShelfUnitValid = false;
        [ObservableProperty] private bool isReferenceUnitValid = false;


        /// <summary>
        /// Sends the text to the control first, because the unit check reads GracePeriod state that
        /// depends on the value just set. It fails with "FOO" only when that state reports an
        /// invalid unit. It succeeds when the instance is not a Sample.
        /// </summary>
        public static ValidationResult? ValidateSelectedGracePeriod(string? value, ValidationContext context)
        {
            if (context.ObjectInstance is Sample sample)
            {
                sample.control.SetGracePeriodValue(value!);
                if (!sample.control.SpecimenManager.GracePeriod.IsQuantityUnitValid)
                {
                    return new ValidationResult("FOO");
                }
            }
            return ValidationResult.Success;
        }

        /// <summary>
        /// Uses a direct cast, so a validation context whose instance is not a Sample throws
        /// InvalidCastException. The result is always success.
        /// </summary>
        public static ValidationResult? ValidateSelectedReferenceUnit(  ReferenceQuantityTypes value, ValidationContext context)
        {
            ((Sample)context.ObjectInstance).control.SetReferenceQuantityUnit(value);
            return ValidationResult.Success;
        }

        public static ValidationResult? ValidateSelectedIsSelfUnitValid(bool value, ValidationContext context)
        {
            if (context.ObjectInstance is Sample sample)
            {
                // Assigning None again would raise no change, because the generated setter ignores
                // equal values. Going through Years and back fires two changes instead. When
                // IsInit is false, the control receives SetGracePeriodUnit(Years) and then
                // SetGracePeriodUnit(None), ending at None.
                if (sample.ShelfLifeUnit == GracePeriodTypes.None)
                {
                    sample.ShelfLifeUnit = GracePeriodTypes.Years;
                    sample.ShelfLifeUnit = GracePeriodTypes.None;
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Forwards the chosen unit to the control and always reports success. The unit is not
        /// checked here.
        /// </summary>
        public static ValidationResult? ValidateSelectedShelfLifeUnit(GracePeriodTypes value, ValidationContext context)
        {
            if (context.ObjectInstance is Sample sample)
            {
                sample.control.SetGracePeriodUnit(value);
            }
            
            return ValidationResult.Success;
        }

      
        /// <summary>
        /// Chooses its action by the context's DisplayName. DeliveryDate does nothing.
        /// ExpirationDate passes the date part, formatted in the current culture's short date
        /// pattern. Any other name throws.
        /// </summary>
        public static ValidationResult? ValidateSelectedDateTime(DateTimeOffset value, ValidationContext context)
        {
            switch (context.DisplayName)
            {
                case "DeliveryDate":
                    break;

                case "ExpirationDate":
                    {
                        ((Sample)context.ObjectInstance).control.SetExpiryDate(value.Date.ToShortDateString());
                    }
                    break;

                default:
                    throw new NotImplementedException("Sample.ValidateSelectedText: " + context.DisplayName);
            }

            return ValidationResult.Success;
        }

        partial void OnCasNumberChanged(string? oldValue, string? newValue)
        {
            // Sets the value before reading IsEntryValid, so the error flag reflects the new
            // entry.
            this.control!.SetCasNumber(newValue!);

            this.CasNumberHasError = !((InputField)this.control!.SpecimenManager.CasNumber).IsEntryValid;
        }

        partial void OnManufacturerChanged(string? oldValue, string? newValue)
        {
            this.control!.SetProducer(newValue!);
        }

        partial void OnBatchNumberChanged(string? oldValue, string? newValue)
        {
            this.control!.SetBatch(newValue!);                        
        }

        partial void OnReferenceQuantityChanged(string? oldValue, string? newValue)
        {
            // Null is sent as an empty string. The hooks that use newValue! pass null on
            // unchanged.
            this.control!.SetReferenceQuantityValue(newValue ?? string.Empty);
        }

        partial void OnReferenceUnitChanged(ReferenceQuantityTypes oldValue, ReferenceQuantityTypes newValue)
        {    
            // Calls the control only when the unit actually differs.
            if (newValue != oldValue)
            {
                this.control!.SetReferenceQuantityUnit(newValue);
            }
        }

        partial void OnSupplierChanged(string? oldValue, string? newValue)
        {
            this.control!.SetDistributor(newValue!);
        }
        
        partial void OnPriceChanged(string? oldValue, string? newValue)
        {
            this.control!.SetPrice(newValue ?? string.Empty);
        }

        partial void OnExpirationDateChanged(string? oldValue, string? newValue)
        {
            this.control!.SetExpiryDate(newValue!);
        }

        partial void OnShelfLifeChanged(string? oldValue, string? newValue)
        {
            // Reads the backing field directly, which has the same value as IsInit.
            if (isInit)
            {
                return;
            }

            this.control!.SetGracePeriodValue(newValue ?? string.Empty);

            // Only the quantity value's validity drives this flag. The unit's validity is not
            // checked here.
            ShelfLifeHasError = !this.control!.SpecimenManager.GracePeriod.IsQuantityValueValid;          
        }

        partial void OnShelfLifeUnitChanged(GracePeriodTypes oldValue, GracePeriodTypes newValue)
        {
            if (IsInit)
            {
                return;
            }

            if (newValue != oldValue)
            {
                // The unit is forwarded only outside initialization, and only when it changed.
                this.control!.SetGracePeriodUnit(newValue);
            }
        }

        partial void OnCorrectionFactorChanged(string? oldValue, string? newValue)
        {
            this.control!.SetCorrectionFactor(newValue ?? string.Empty);
        }

        partial void OnDeliveryDateChanged(string? oldValue, string? newValue)
        {
            // Under a ThirdParty substance selection, an invalid delivery date is not flagged as
            // an error.
            bool isDefault = this.control!.SubstanceManager.SubstancesCatalog.SelectionType == CchsEnums.SubstanceSelectionType.ThirdParty;

            this.control!.SetDeliveryDate(newValue!);

            // The non-short-circuit | evaluates both operands. For example, an invalid entry with
            // ThirdParty gives !(false | true), which is false, so there is no error. An invalid
            // entry with another selection type gives true.
            DeliveryDateHasError     = !(((InputField)this.control!.SpecimenManager.DeliveryDate).IsEntryValid | isDefault);
            // The message is copied even when no error is flagged, so it may be non-empty while
            // DeliveryDateHasError is false.
            DeliveryDateErrorMessage =   ((InputField)this.control!.SpecimenManager.DeliveryDate).ErrorMessage;
        }
    }
}
