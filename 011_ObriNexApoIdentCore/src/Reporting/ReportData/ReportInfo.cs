/*
 * Gathers everything one protocol report needs from the application's managers into a single
 * object and saves it as an XML metadata file, with PDF, CSV and label-print file names derived
 * from it. The AppControl constructor runs a fixed chain of private setters, and later steps read
 * values that earlier ones filled in: file names need the substance name, batch and measurement
 * date, the footer and CSV name depend on IsMeasurable, and the spectrum comment needs the result
 * data. Read-only helper properties turn stored fields into the strings and dates the report
 * prints. Static methods build sample data, write and read the XML, and convert older metadata
 * files found in the profiles' archive year directories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Authentication;
using Obrinex.AnalysisModule.Identification;
using static Obrinex.AnalysisModule.Identification.ValidationReportInfo;
using Obrinex.ApoIdentCommon;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore.Reporting.LabelPrint;
using Obrinex.ApoIdentCore.SectionManager.Measurement;
using Obrinex.ApoIdentCore.SectionManager.Pharmacy;
using Obrinex.ApoIdentCore.SectionManager.Result;
using Obrinex.ApoIdentCore.SectionManager.Specimen;
using Obrinex.ApoIdentCore.SectionManager.Specimen.Generic;
using Obrinex.ApoIdentCore.SectionManager.Substance;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.Common;
using Obrinex.Common.I18n;
using Obrinex.Common.IO;
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.SGS.Benchtop.Transformations;
using Obrinex.Spectroscopy;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.Reporting.ReportData
{
    /// <summary>
    /// Holds both plain data copied from the managers and derived output values; properties marked
    /// XmlSerialization form the persisted part, while device, spectrum and result objects are only
    /// filled when the instance is built from an AppControl.
    /// </summary>
    public class ReportInfo
    {
        /// <summary>
        /// Name of the root element searched for in old-format metadata files by ReadOldVersion.
        /// </summary>
        private const string QUERY_TAG = "QueryMetaData";
        /// <summary>
        /// Written as the white reference value in SetMeasuringData and also placed into the footer
        /// of measurable reports.
        /// </summary>
        public const string USE_ZENITH = "Zenith";
        /// <summary>
        /// Default for ReportInfoVersion on every new instance; converted old files are stamped
        /// "1.0" instead.
        /// </summary>
        public const string VERSION = "3.0";
        /// <summary>
        /// Initial value of RawTHCResult and RawCBDResult; it remains in place whenever
        /// SetResultData finds no report result for the matching model id.
        /// </summary>
        public const double NO_QUANTIFIER_RESULT = -100.0d;
        /// <summary>
        /// Only set for measurable specimens; otherwise it stays 0 and is written as "0" into the
        /// spectrum comment, which is skipped anyway when there is no spectrum.
        /// </summary>
        public byte DimmerValue { get; set; }
        public string Serial                                       { get; set; } = string.Empty;
        public string DeviceName                                   { get; set; } = string.Empty;
        public string OemSerialNumber                              { get; set; } = string.Empty;
        /// <summary>
        /// The translated "n/a" default survives whenever SetMeasuringData takes its non-measurable
        /// branch.
        /// </summary>
        public string ScanEngineVersion                            { get; set; } = Catalog.GetString("n/a");
        public string DeviceConnectionType                         { get; set; } = string.Empty;
        public string SelectedSubstanceId                          { get; set; } = string.Empty;
        public string MatchId                                      { get; set; } = string.Empty;
        public string AdditionalTest                               { get; set; } = string.Empty;
        public string Footer                                       { get; set; } = string.Empty;
        public string Version                                      { get; set; } = string.Empty;
        public string AnalysisMethodVersion                        { get; set; } = string.Empty;
        public string WhiteReference                               { get; set; } = string.Empty;
        public string AnalysisModuleVersion                        { get; set; } = string.Empty;
        public string Creator                                      { get; set; } = string.Empty;
        public string ClassificationName                           { get; set; } = string.Empty;
        /// <summary>
        /// Filled from the selected substance with the currently selected name passed in as a set,
        /// replacing this empty default.
        /// </summary>
        public HashSet<string> Synonyms                            { get; set; } = new HashSet<string>();
        /// <summary>
        /// Holds the keys of the classification's substance-name dictionary, in the order the
        /// dictionary enumerates them.
        /// </summary>
        public List<string> SubstanceNamesOfClassification         { get; set; } = new List<string>();
        public string ReportInfoVersion                            { get; set; } = VERSION;
        /// <summary>
        /// These four paths are filled by SetFileNames when built from the managers, or rebuilt
        /// from the XML location by Read.
        /// </summary>
        public string PdfFileFullName                              { get; set; } = string.Empty;
        public string CsvFileFullName                              { get; set; } = string.Empty;
        public string LabelPrintFileFullName                       { get; set; } = string.Empty;
        public string XmlFileFullName                              { get; set; } = string.Empty;
        public SubstanceSelectionType SelectionType                { get; set; }
        public string QuantificationIdentifier                     { get; set; } = string.Empty;
        public double Rating                                       { get; set; }
        public double MinRating                                    { get; set; }
        public double MatchRating                                  { get; set; }
        public ProbeType ProbeType                                 { get; set; }
        public SpectrumType SpectrumType                           { get; set; }
        public AccessDatabaseType AccessDatabaseType               { get; set; }
        public bool HasValidationDocument                          { get; set; }
        public bool ShowDifferencePlot                             { get; set; }
        public CatalogLocale.LocaleType ServerLocation             { get; set; }
        public TransformationTypes FinderSDTransformation          { get; set; }
        public ClassificationReportInfo ValidationReportInfo       { get; set; }
        public Spectrum Spectrum                                   { get; set; }
        public DataSet MatchBackProjection                         { get; set; }
        public DataSet BackProjection                              { get; set; }
        public QuantificationResult QuantificationResult           { get; set; }
        public AnalysisResultType ResultType                       { get; set; }
        public bool CertificationControl                           { get; set; }
        public PrintForm LabelPrintForm                            { get; set; }
        /// <summary>
        /// The private setter means only the generic specimen step can give this a value; it stays
        /// null when that manager is inactive.
        /// </summary>
        public PrintForm SpecimenReportForm                        { get; private set; }
        public bool IsQuantificationResultValid                    { get; set; }
        public string THCModelId                                   { get; set; }
        public string CBDModelId                                   { get; set; }
        /// <summary>
        /// True only when no generic specimen report form was obtained and the analysis is a
        /// quantification, so an active generic specimen manager that returns a form turns this
        /// off.
        /// </summary>
        public bool IsCannabisMode => this.SpecimenReportForm == null && this.AnalysisType == AnalysisType.Quantification;


        [XmlSerialization]
        public ApoIdentCommon.ApoConfig.Enums.ReferenceQuantityTypes ReferenceQuantityUnit  { get; set; }
        [XmlSerialization]
        public ApoIdentCommon.ApoConfig.Enums.GracePeriodTypes GracePeriodUnit              { get; set; }
        [XmlSerialization]
        public BAKMarkingState BAKMarking                          { get; set; }
        [XmlSerialization]
        public bool HasCustomerResult                              { get; set; }
        [XmlSerialization]
        public bool CustomerResult                                 { get; set; }
        [XmlSerialization]
        public bool IsMatch                                        { get; set; }
        [XmlSerialization]
        public ClassificationType ClassificationType               { get; set; }
        [XmlSerialization]
        public ApoIdentCommon.ApoConfig.Enums.ReportCountryType ReportCountry               { get; set; }
        [XmlSerialization]
        public bool CannabisResultIsTrustable                      { get; set; }
        [XmlSerialization]
        public bool HasGenericLabelPrint                           { get; set; }


        /// <summary>
        /// Expiry date, which is the minimum of the date stored in the expirty date field or the result of expiry
        /// date + grace period (only if a valid reference quantity was given for quantification methods).
        /// </summary>
        public DateTime MinExpiryDate
        {
            // Combines the release Date with the grace period and returns whichever of that result
            // and ExpireDate comes first.
            get
            {
                // With no grace value entered there is nothing to add, so the entered expiry date
                // is returned directly.
                if (string.IsNullOrEmpty(this.GracePeriodValue))
                    return this.ExpireDate;

                // Date is the measurement date set by SetMeasuringData, either the processed
                // spectrum's timestamp or the manager's NotMeasurableDate.
                DateTime date = Date;
                // NumberStyles.None accepts digits only: "12" parses, while " 12", "-3" or "1,000"
                // do not, and then no grace period is added to the date.
                if (int.TryParse(this.GracePeriodValue,
                    NumberStyles.None,
                    CultureInfo.CurrentUICulture,
                    out int gracePeriod))
                {
                    // Example: unit Weeks with value 3 adds 7 * 3 = 21 days to Date; unit Months
                    // with 3 adds three calendar months.
                    switch (this.GracePeriodUnit)
                    {
                        case ApoIdentCommon.ApoConfig.Enums.GracePeriodTypes.Days: date = date.AddDays            (gracePeriod); break;
                        case ApoIdentCommon.ApoConfig.Enums.GracePeriodTypes.Weeks: date = date.AddDays           (7 * gracePeriod); break;
                        case ApoIdentCommon.ApoConfig.Enums.GracePeriodTypes.Months: date = date.AddMonths        (gracePeriod); break;
                        case ApoIdentCommon.ApoConfig.Enums.GracePeriodTypes.Years: date = date.AddYears          (gracePeriod); break;
                        // A None or unknown unit pushes the date to DateTime.MaxValue, so the
                        // comparison below always returns ExpireDate.
                        case ApoIdentCommon.ApoConfig.Enums.GracePeriodTypes.None:
                        default:
                            date = DateTime.MaxValue;
                            break;
                    }
                }

                // If the entered expire date is before the date calculated from grace period and release date, return
                // the expire date as it is a stricter limit.
                if (ExpireDate < date)
                    return this.ExpireDate;

                // Example: ExpireDate 30 days after Date with a grace period of 2 weeks gives Date
                // + 14 days, which is earlier than ExpireDate and is returned.
                return date;
            }
        }
        /// <summary>
        /// Reference quantity as string for report output
        /// </summary>
        public string ReferenceQuantity
        {
            get
            {
                // Both a unit other than None and a non-empty value are needed; either one missing
                // yields an empty string rather than a half-filled field.
                if (this.ReferenceQuantityUnit == ApoIdentCommon.ApoConfig.Enums.ReferenceQuantityTypes.None)
                    return string.Empty;

                if (string.IsNullOrEmpty(this.ReferenceQuantityValue))
                    return string.Empty;

                // Produces the value, a space and the translated unit name.
                return string.Format(
                    "{0} {1}",
                    this.ReferenceQuantityValue,
                    ((Enum)this.ReferenceQuantityUnit).xGetI18nString(false));
            }
        }
        /// <summary>
        /// Grace period as string for report output
        /// </summary>
        public string GracePeriod
        {
            get
            {
                // Same rule as ReferenceQuantity: no unit or no value yields an empty string.
                if (this.GracePeriodUnit == ApoIdentCommon.ApoConfig.Enums.GracePeriodTypes.None)
                    return string.Empty;

                if (string.IsNullOrEmpty(this.GracePeriodValue))
                    return string.Empty;

                return string.Format(
                    "{0} {1}",
                    this.GracePeriodValue,
                    ((Enum)this.GracePeriodUnit).xGetI18nString(false));
            }
        }
        /// <summary>
        /// Price as string for report output
        /// </summary>
        public string Price
        {
            get
            {
                // A price without currency or without amount prints nothing; otherwise it prints
                // "amount currency".
                if (string.IsNullOrEmpty(this.PriceUnit))
                    return string.Empty;

                if (string.IsNullOrEmpty(this.PriceValue))
                    return string.Empty;

                return string.Format("{0} {1}", this.PriceValue, this.PriceUnit);
            }
        }

        /// <summary>
        /// Manufacturer and distributor as a single string, separated by a slash if both are given.
        /// </summary>
        public string ProducerAndDistributor
        {
            get
            {
                // Example: Producer "A", Distributor "B" gives "A / B"; empty Producer gives just
                // the distributor, which may itself be empty.
                var producerAndDistributor = this.Producer;
                if (string.IsNullOrEmpty(producerAndDistributor))
                    producerAndDistributor = this.Distributor;
                else if (!string.IsNullOrEmpty(this.Distributor))
                    producerAndDistributor += " / " + this.Distributor;

                return producerAndDistributor;
            }
        }

        /// <summary>
        /// Date as short date string
        /// </summary>
        public string DateAsShortDateString => Date.ToShortDateString();
        /// <summary>
        /// Expire date as short date string
        /// </summary>
        public string ExpireDateAsShortDateString => ExpireDate.ToShortDateString();
        /// <summary>
        /// Minimum expiry date as short date string
        /// </summary>
        public string MinExpiryDateAsShortDateString => MinExpiryDate.ToShortDateString();

        #region Pharmacy
        [XmlSerialization]
        public string Company                                       { get; set; } = string.Empty;
        [XmlSerialization]
        public string Street                                        { get; set; } = string.Empty;
        [XmlSerialization]
        public string Town                                          { get; set; } = string.Empty;
        #endregion

        #region Specimen
        [XmlSerialization(caseUnsensitiveAlias: "Ppn")]
        public string CasNumber                                     { get; set; } = string.Empty;
        [XmlSerialization(caseUnsensitiveAlias: "Manufacturer")]
        public string Producer                                      { get; set; } = string.Empty;
        [XmlSerialization]
        public string Batch                                         { get; set; } = string.Empty;
        [XmlSerialization]
        public string ReferenceQuantityValue                        { get; set; } = string.Empty;
        [XmlSerialization]
        public string Distributor                                   { get; set; } = string.Empty;
        [XmlSerialization]
        public string PriceValue                                    { get; set; } = string.Empty;
        [XmlSerialization]
        public string PriceUnit                                     { get; set; } = string.Empty;
        /// <summary>
        /// Each instance takes the clock time at creation; this stays when no classic specimen
        /// manager is active, while the generic manager may replace it with DateTime.MinValue.
        /// </summary>
        [XmlSerialization]
        public DateTime ExpireDate                                  { get; set; } = DateTime.Now;
        [XmlSerialization]
        public string GracePeriodValue                              { get; set; } = string.Empty;
        [XmlSerialization]
        public string CorrectionFactor                              { get; set; } = string.Empty;
        /// <summary>
        /// Also defaults to the creation time and is only replaced by an active classic specimen
        /// manager.
        /// </summary>
        [XmlSerialization]
        public DateTime DeliveryDate                                { get; set; } = DateTime.Now;
        #endregion

        #region Substance
        [XmlSerialization]
        public DateTime Date                                       { get; set; } = DateTime.Now;
        [XmlSerialization(caseUnsensitiveAlias: "BAKMrkingActivated")]
        public bool BAKMarkingActivated                            { get; set; } = true;
        [XmlSerialization]
        public string SubstanceClass                               { get; set; } = string.Empty;
        /// <summary>
        /// The name typed in into the "title" of the substance
        /// </summary>
        [XmlSerialization]
        public string DefaultName                                  { get; set; } = string.Empty;
        [XmlSerialization]
        public string LatinName                                    { get; set; } = string.Empty;
        [XmlSerialization]
        public string SelectedName                                 { get; set; } = string.Empty;
        [XmlSerialization]
        public string SubstanceTradeName                           { get; set; } = string.Empty;
        [XmlSerialization]
        public string TestId                                       { get; set; } = string.Empty;
        [XmlSerialization(caseUnsensitiveAlias: "User")]
        public string Operator                                     { get; set; } = string.Empty;
        [XmlSerialization]
        public string Comment                                      { get; set; } = string.Empty;
        [XmlSerialization]
        public bool IsMeasurable                                   { get; set; } = true;
        [XmlSerialization]
        public string THCInput                                     { get; set; } = string.Empty;
        [XmlSerialization]
        public string CBDInput                                     { get; set; } = string.Empty;
        /// <summary>
        /// Both raw results start at NO_QUANTIFIER_RESULT and are only overwritten in the
        /// quantification branch of SetResultData.
        /// </summary>
        [XmlSerialization]
        public double RawTHCResult                                 { get; set; } = NO_QUANTIFIER_RESULT;
        [XmlSerialization]
        public double RawCBDResult                                 { get; set; } = NO_QUANTIFIER_RESULT;
        [XmlSerialization]
        public string Variety                                      { get; set; } = string.Empty;
        /// <summary>
        /// The constructor overwrites this from the ResultManager; Identification remains only for
        /// instances built otherwise.
        /// </summary>
        [XmlSerialization]
        public AnalysisType AnalysisType                           { get; set; } = AnalysisType.Identification;
        [XmlSerialization]
        public string CannabisClassification                       { get; set; } = string.Empty;

        #endregion


        #region Constructors


        public ReportInfo()
        {
        }

        /// <summary>
        /// Runs the setters in a fixed order; reordering breaks steps that read values set by
        /// earlier ones, such as the footer reading IsMeasurable or the file names reading Date and
        /// Batch.
        /// </summary>
        public ReportInfo(AppControl control)
        {
            // Only copies the operator name; the pharmacy address itself comes from the profile in
            // the next step.
            this.SetPharmacyData(control.PharmacyManager);

            this.SetProfileData(control.ProfileManager);

            // The profile flag decides whether the classification's validation report info is
            // copied.
            this.SetSubstanceData(control.SubstanceManager, control.ProfileManager.CurrentProfile.PrintValidationWhitinProtocol);

            // The generic manager runs first, so when both specimen managers are active the
            // classic one overwrites Batch, Producer and ExpireDate.
            this.SetSpecimenData(control.GenericSpecimenManager);
            this.SetSpecimenData(control.SpecimenManager);

            // Sets Date, Spectrum and device data used by SetFileNames and SetReportInfo below.
            this.SetMeasuringData(control.MeasurementManager);

            // Must run before SetReportInfo, which reads AnalysisType, ratings and the
            // quantification result.
            this.SetResultData(control.ResultManager);

            this.SetFooter(control);

            // Needs DefaultName, LatinName, Batch, Date, IsMeasurable and HasGenericLabelPrint,
            // all set by the steps above.
            this.SetFileNames(control.ProfileManager);

            // Writes the collected values into the spectrum's comment, so it has to follow the
            // measuring and result steps.
            this.SetReportInfo();

            // Runs last, after every property it may read has been filled.
            this.SetGenericLabelPrintData();
        }

        #endregion


        #region Set the ReportInfo from Managers


        /// <summary>
        /// Copies the pharmacy address and report switches from the currently active profile only.
        /// </summary>
        private void SetProfileData(ProfileManager profile_manager)
        {
            this.Company = profile_manager.CurrentProfile.Company;
            this.Town = profile_manager.CurrentProfile.Town;
            this.Street = profile_manager.CurrentProfile.Street;
            this.ReportCountry = profile_manager.CurrentProfile.ReportCountry;
            this.ShowDifferencePlot = profile_manager.CurrentProfile.ShowDifference;
            // BAK marking counts as activated only when the profile both switches it on and
            // reports it as usable.
            this.BAKMarkingActivated = profile_manager.CurrentProfile.BakMarking.IsActive && profile_manager.CurrentProfile.IsBakMarkingUsable;
            this.CertificationControl = profile_manager.CurrentProfile.CertificationControl;
        }

        private void SetPharmacyData(PharmacyManager pharmacy_manager)
        {
            // The operator is the value currently entered in the pharmacy manager's operator
            // field.
            this.Operator = pharmacy_manager.Operator.GetEntryValue();
        }

        /// <summary>
        /// Every value is taken from the catalog's current selection, so this reflects whatever
        /// substance and classification are selected when the constructor runs.
        /// </summary>
        private void SetSubstanceData(SubstanceManager substance_manager, bool print_validation_report)
        {
            this.DefaultName =
                substance_manager.SubstancesCatalog.Substance.PrimaryDefaultName;

            this.LatinName =
                substance_manager.SubstancesCatalog.Substance.PrimaryLatinName;

            this.SelectedName =
                substance_manager.SubstancesCatalog.SelectedSubstanceName;

            this.SubstanceTradeName =
                substance_manager.SubstancesCatalog.SubstanceTradeName;

            this.SubstanceClass =
                substance_manager.SubstancesCatalog.ModelClass.Name;

            this.AccessDatabaseType =
                substance_manager.SubstancesCatalog.ModelClass.DatabaseInfo.DatabaseType;

            this.SelectedSubstanceId =
                substance_manager.SubstancesCatalog.Substance.Id;

            this.ClassificationName =
                substance_manager.SubstancesCatalog.Classification.Name;

            this.ClassificationType =
                substance_manager.SubstancesCatalog.Classification.ClassificationType;

            this.HasValidationDocument =
                substance_manager.SubstancesCatalog.ModelClass.HasValidationDocument;

            this.IsMeasurable =
                substance_manager.SubstancesCatalog.Classification.IsNirMeasurable;

            // Passing null to GetSubstanceNames and keeping only the keys yields a plain list of
            // names.
            this.SubstanceNamesOfClassification =
                substance_manager.SubstancesCatalog.Classification.GetSubstanceNames(null).Keys.ToList();

            // The server location comes from the static catalog locale, not from the substance
            // manager.
            this.ServerLocation = CatalogLocale.GetLocaleType();
            this.BAKMarking = substance_manager.BakMarking.GetEntryValue();
            this.Synonyms = substance_manager.SubstancesCatalog.Substance.GetSynonyms(new HashSet<string> { this.SelectedName });
            this.SelectionType = substance_manager.SubstancesCatalog.SelectionType;
            // The null-conditional chain yields null when the model class or its application is
            // missing, and HasGenericLabelPrint then becomes false.
            this.LabelPrintForm = substance_manager.SubstancesCatalog.ModelClass?.PlsnApplication?.LabelPrintForm;
            this.HasGenericLabelPrint = this.LabelPrintForm is not null;

            // Module version and validation info are only recorded for NIR-measurable selections;
            // otherwise AnalysisModuleVersion stays empty and ValidationReportInfo stays null.
            if (substance_manager.SubstancesCatalog.IsSelectedSubstanceNirMeasurable)
            {
                this.AnalysisModuleVersion =
                    substance_manager.CurrentServerInfo.Version.ModuleVersion;

                if (print_validation_report)
                    this.ValidationReportInfo = substance_manager.SubstancesCatalog.Classification.ReportInfo;
            }

        }

        private void SetSpecimenData(SpecimenManager specimen_manager)
        {
            // An inactive manager leaves every specimen field at its default or at what the
            // generic specimen step already set.
            if (!specimen_manager.IsActive)
                return;

            this.CasNumber =
                specimen_manager.CasNumber.GetEntryValue();

            this.Batch =
                specimen_manager.Batch.GetEntryValue();

            this.ExpireDate =
                specimen_manager.ExpirationDate.DateTimeValue;

            this.Producer =
                specimen_manager.Producer.GetEntryValue();

            // Quantity value and unit come from two separate GetEntryValue calls on the same
            // field.
            this.ReferenceQuantityValue =
                specimen_manager.ReferenceQuantity.GetEntryValue().QuantityValue;

            this.ReferenceQuantityUnit =
                specimen_manager.ReferenceQuantity.GetEntryValue().QuatityUnit;

            this.Distributor =
                specimen_manager.Distributor.GetEntryValue();

            // Grace value and unit are stored separately and recombined by the GracePeriod and
            // MinExpiryDate properties.
            this.GracePeriodValue =
                specimen_manager.GracePeriod.GetEntryValue().GracePeriodValue;

            this.GracePeriodUnit =
                specimen_manager.GracePeriod.GetEntryValue().GracePeriodUnit;

            this.CorrectionFactor =
                specimen_manager.CorrectionFactor.GetEntryValue();

            this.DeliveryDate =
                specimen_manager.DeliveryDate.DateTimeValue;

            this.PriceValue =
                specimen_manager.Price.GetEntryValue();

            this.PriceUnit =
                specimen_manager.Price.Currency;

            this.THCInput =
                specimen_manager.THC.GetEntryValue();

            this.CBDInput =
                specimen_manager.CBD.GetEntryValue();

            this.Variety =
                specimen_manager.Variety.GetEntryValue();
        }

        private void SetSpecimenData(GenericSpecimenManager specimen_manager)
        {
            // Returns before any null-conditional access, so the manager itself must not be null
            // here; the ?. and ?? below only guard against null results of its methods.
            if (!specimen_manager.IsActive)
                return;

            // Stored through the private setter; a non-null form turns IsCannabisMode off.
            this.SpecimenReportForm = specimen_manager?.GetTestReportForm();

            this.Batch = specimen_manager?.GetRelevantBatchNumber() ?? String.Empty;

            this.Producer = specimen_manager?.GetManufacturer() ?? String.Empty;

            // A missing expiry date becomes DateTime.MinValue, which MinExpiryDate then returns
            // whenever no grace value is set.
            this.ExpireDate = specimen_manager?.GetExpiryDate() ?? DateTime.MinValue;
        }

        private void SetMeasuringData(IMeasurementManager measuring_manager)
        {
            // Uses the measuring manager's own measurability flag, which is separate from
            // IsMeasurable taken from the classification.
            if (measuring_manager.IsNirMeasurable)
            {
                this.DimmerValue =
                    measuring_manager.Finder.DimmerValue;

                this.WhiteReference =
                    USE_ZENITH;

                this.ScanEngineVersion =
                    measuring_manager.Finder.ScanEngineVersion;

                this.Serial =
                    measuring_manager.Finder.Serial;

                this.DeviceName =
                    measuring_manager.Finder.DeviceName;

                this.OemSerialNumber =
                    measuring_manager.Finder.OemSerialNumber;

                this.FinderSDTransformation =
                    measuring_manager.Finder.Current.TransformationType;

                this.TestId =
                    measuring_manager.GetTestId();

                this.Creator =
                    measuring_manager.ProcessedSpectrum.Creator;

                this.Spectrum =
                    measuring_manager.ProcessedSpectrum;

                this.ProbeType =
                    measuring_manager.ProcessedSpectrum.ProbeType;

                this.SpectrumType =
                    measuring_manager.ProcessedSpectrum.SpectrumType;

                this.Date =
                    measuring_manager.ProcessedSpectrum.Timestamp;

                // Devices without an OEM serial number report their regular serial in its place.
                if (string.IsNullOrEmpty(this.OemSerialNumber))
                {
                    this.OemSerialNumber = this.Serial;
                }

                // Builds "product | connection", for example "X | USB"; remote devices
                // additionally get " - " and the remote server address appended.
                this.DeviceConnectionType = $"{measuring_manager.Finder.ProductName} | {measuring_manager.Finder.ConnectionType}";

                if (measuring_manager.Finder.Device.Info.IsRemote)
                {
                    this.DeviceConnectionType += " - " + measuring_manager.Finder.RemoteDeviceServerAddress;
                }
            }
            else
            {
                // Without a measurement, Date comes from the manager's not-measurable date and
                // Spectrum stays null, which makes SetReportInfo skip its work.
                this.Date =
                    measuring_manager.NotMeasurableDate;

                this.TestId =
                    measuring_manager.GetTestId();
            }
        }

        /// <summary>
        /// Fills either the identification fields or the quantification fields depending on
        /// AnalysisType, then the comment and customer-evaluation fields in every case.
        /// </summary>
        private void SetResultData(ResultManager result_manager)
        {
            this.AnalysisType =
                result_manager.AnalysisType;

            this.ResultType =
                result_manager.ResultType;

            // Cleared first so a non-measurable result never keeps a method version.
            this.AnalysisMethodVersion = string.Empty;

            if (result_manager.IsNirMeasurable)
            {
                if (result_manager.AnalysisType == AnalysisType.Identification)
                {
                    // Version combines the identifier name with its date in parentheses.
                    this.Version =
                        result_manager.IdentificationResult.IdentifierName
                        + " (" + result_manager.IdentificationResult.Date.ToString("yyyy-MM-dd hh:mm") + ")";

                    this.Rating =
                        result_manager.IdentificationResult.Rating;

                    this.MinRating =
                        result_manager.IdentificationResult.MinRating;

                    this.MatchId =
                        result_manager.IdentificationResult.MatchId;

                    this.MatchRating =
                        result_manager.IdentificationResult.MatchRating;

                    // IsMatch comes from the manager's true-positive flag rather than from
                    // comparing Rating and MinRating here.
                    this.IsMatch =
                        result_manager.IdentificationIsTruePositive;

                    this.MatchBackProjection =
                        result_manager.IdentificationResult.MatchBackProjection;

                    this.BackProjection =
                        result_manager.IdentificationResult.SpectrumBackProjection;

                    this.AnalysisMethodVersion =
                        result_manager.IdentificationResult.AnalysisMethodVersion;
                }
                else
                {
                    // Any analysis type other than Identification takes this branch and assumes a
                    // quantification result is present.
                    this.QuantificationResult =
                        result_manager.QuantificationResult;

                    this.QuantificationIdentifier =
                        this.QuantificationResult.Identifier;

                    this.IsQuantificationResultValid =
                        this.QuantificationResult.HasValidResult;

                    // SingleOrDefault returns null when no result carries this model id and throws
                    // when more than one does; a null leaves RawCBDResult at NO_QUANTIFIER_RESULT
                    // and CBDModelId unset.
                    var cbdResult = this.QuantificationResult.ReportResults.SingleOrDefault(e => e.PlsnModelData.Id == "PLSM_001");

                    if (cbdResult is not null)
                    {
                        this.RawCBDResult = cbdResult.PlsnSingleResult.ContentInPercent;
                        this.CBDModelId = cbdResult.PlsnModelData.Id;
                    }

                    // Same lookup for the THC model id; a missing result keeps RawTHCResult at its
                    // default.
                    var thcResult = this.QuantificationResult.ReportResults.SingleOrDefault(e => e.PlsnModelData.Id == "PLSM_002");

                    if (thcResult is not null)
                    {
                        this.RawTHCResult = thcResult.PlsnSingleResult.ContentInPercent;
                        this.THCModelId = thcResult.PlsnModelData.Id;
                    }

                    this.CannabisClassification =
                        result_manager.QuantificationResult.ClassificationName;

                    // Both validity flags come from the same HasValidResult value; only
                    // CannabisResultIsTrustable is marked for XML.
                    this.CannabisResultIsTrustable =
                        result_manager.QuantificationResult.HasValidResult;

                    this.AnalysisMethodVersion =
                        result_manager.QuantificationResult.AnalysisMethodeVersion;
                }
            }
            else
            {
                // A non-measurable result is always reported as no match.
                this.IsMatch = false;
            }

            // Comment, additional test and customer evaluation are copied whether or not a
            // measurement exists.
            this.Comment =
                result_manager.Comment.GetEntryValue();

            this.AdditionalTest =
                result_manager.AdditopalTestField.GetEntryValue();

            // CustomerResult holds the customer's own evaluation; HasCustomerResult decides
            // whether it goes into the protocol.
            this.CustomerResult =
                result_manager.CurrentAdditionalTest.ProtocolCustomerEvaluation;

            this.HasCustomerResult =
                result_manager.CurrentAdditionalTest.InsertIntoProtocol;
        }

        /// <summary>
        /// Picks one of two translated footer templates depending on IsMeasurable, which
        /// SetSubstanceData must already have set.
        /// </summary>
        private void SetFooter(AppControl control)
        {
            if (this.IsMeasurable)
            {
                var serverInfo = control.SubstanceManager.CurrentServerInfo;

                this.Footer = string.Format(
                    Catalog.GetString("Created by NextStep {0} {1} ,{2} {3}, SGS: {4}, White reference: {5}, {6}, {7}, https://www.obrinex.com"),
                    ApoIdentInfo.NAME,
                    ApoIdentInfo.FullVersion,
                    control.SubstanceManager.SubstancesCatalog.AnalysisType.GetProductName(),
                    serverInfo.Version.ModuleVersion,
                    control.MeasurementManager.Finder.Serial,
                    USE_ZENITH,
                    serverInfo.ModelTypeInfo,
                    ApoIdentInfo.COPYRIGHT);
            }
            else
            {
                this.Footer = string.Format(
                    Catalog.GetString("Created by NextStep {0} {1}, {2}, http://www.obrinex.com"),
                    ApoIdentInfo.NAME,
                    ApoIdentInfo.FullVersion,
                    ApoIdentInfo.COPYRIGHT);
            }
        }

        private void SetFileNames(ProfileManager profile_manager)
        {
            // All file names share the base built by GetProtocolNameWithoutFileExtension and
            // differ only in directory and extension; PDF and XML are always set.
            this.PdfFileFullName = this.GetProtocolPdfFileName(profile_manager);
            this.XmlFileFullName = this.GetProtocolXmlFileName(profile_manager);

            // A CSV path exists only for measurable reports, leaving CsvFileFullName empty
            // otherwise.
            if (this.IsMeasurable)
            {
                this.CsvFileFullName = this.GetProtocolCsvFileName(profile_manager);
            }

            // The label print path is only set when a label print form exists, and Write relies on
            // it in that case.
            if (this.HasGenericLabelPrint)
            {
                this.LabelPrintFileFullName = this.GetProtocolLabelPrintFileName(profile_manager);
            }
        }

        private void SetGenericLabelPrintData()
        {
            // A LabelInfo is built from this fully populated instance only when a label print form
            // exists.
            if (this.HasGenericLabelPrint)
            {
                var labelInfo = new LabelInfo(this);
            }
        }

        private void SetReportInfo()
        {
            // Spectrum is null for non-measurable reports, and then no comment is written.
            if (this.Spectrum is null)
                return;

            var info = new StringBuilder();

            // Each line has the form "[Apo-Ident::Key]value" followed by a newline; CasNumber is
            // written under the Pzn key and the operator under User.
            _ = info.AppendFormat("[Apo-Ident::SubstanceClass]{0}\n",       this.SubstanceClass);
            _ = info.AppendFormat("[Apo-Ident::Specimen]{0}\n",             this.DefaultName);
            _ = info.AppendFormat("[Apo-Ident::Latin]{0}\n",                this.LatinName);
            _ = info.AppendFormat("[Apo-Ident::Batch]{0}\n",                this.Batch);
            _ = info.AppendFormat("[Apo-Ident::Pzn]{0}\n",                  this.CasNumber);
            _ = info.AppendFormat("[Apo-Ident::Supplier]{0}\n",             this.Producer);
            _ = info.AppendFormat("[Apo-Ident::ExpireDate]{0}\n",           this.ExpireDate.ToString("yyyy-MM-dd"));
            _ = info.AppendFormat("[Apo-Ident::DeviceName]{0}\n",           this.DeviceName);
            _ = info.AppendFormat("[Apo-Ident::DimmerValue]{0}\n",          this.DimmerValue.ToString());
            _ = info.AppendFormat("[Apo-Ident::ScanEngineVersion]{0}\n",    this.ScanEngineVersion);
            _ = info.AppendFormat("[Apo-Ident::DeviceConnectionType]{0}\n", this.DeviceConnectionType);
            _ = info.AppendFormat("[Apo-Ident::TestId]{0}\n",               this.TestId);
            _ = info.AppendFormat("[Apo-Ident::User]{0}\n",                 this.Operator);
            _ = info.AppendFormat("[Apo-Ident::Comment]{0}\n",              this.Comment);
            _ = info.AppendFormat("[Apo-Ident::SelectedSubstanceId]{0}\n",  this.SelectedSubstanceId);

            // Identification adds match and rating lines; every other analysis type lists one line
            // per quantification report result.
            if (this.AnalysisType == AnalysisType.Identification)
            {
                _ = info.AppendFormat("[Apo-Ident::IsMatch]{0}\n",        this.IsMatch.ToString());
                // Ratings are formatted with the spectrum's culture, so the decimal separator
                // matches that culture; booleans print as True or False.
                _ = info.AppendFormat("[Apo-Ident::Confidence]{0}\n",     this.Rating.ToString(this.Spectrum.CultureInfo));
                _ = info.AppendFormat("[Apo-Ident::MinRating]{0}\n",      this.MinRating.ToString(this.Spectrum.CultureInfo));
                _ = info.AppendFormat("[Apo-Ident::MatchName]{0}\n",      this.MatchId);
                _ = info.AppendFormat("[Apo-Ident::MatchRating]{0}\n",    this.MatchRating.ToString(this.Spectrum.CultureInfo));
                _ = info.AppendFormat("[Apo-Ident::CustomerEval]{0}\n",   this.CustomerResult.ToString());
            }
            else
            {
                // Relies on QuantificationResult having been set by SetResultData; each line has
                // the form "id::name::percent".
                foreach (var result in this.QuantificationResult.ReportResults)
                {
                    _ = info.AppendFormat("[Apo-Ident:QuantificationResult]{0}::{1}::{2}\n", result.PlsnModelData.Id, result.PlsnModelData.Name, result.PlsnSingleResult.ContentInPercent.ToString(this.Spectrum.CultureInfo));
                }
            }

            _ = info.AppendFormat("[Apo-Ident::Version]{0}\n", this.Version);
            _ = info.AppendFormat("[Apo-Ident::AnalysisMethodVersion]{0}\n", this.AnalysisMethodVersion);
            _ = info.AppendFormat("[Apo-Ident::WhiteReference]{0}\n", this.WhiteReference);
            // The last line has no trailing newline.
            _ = info.AppendFormat("[Apo-Ident::FinderSDTransformation]{0}", this.FinderSDTransformation.ToString());

            // The built text replaces whatever comment the spectrum carried before.
            this.Spectrum.Comment = info.ToString();

        }

        #endregion


        #region File paths for protocol


        /// <summary>
        /// Builds the shared base file name from a shortened substance name, the batch and the
        /// measurement timestamp.
        /// </summary>
        private string GetProtocolNameWithoutFileExtension(ProfileManager profile_manager)
        {
            var name = this.DefaultName;

            // The Latin name is used only when it is non-empty and the profile chooses Latin
            // names; otherwise DefaultName stays.
            if (!string.IsNullOrEmpty(this.LatinName)
                && profile_manager.CurrentProfile.FileNameStart == ApoIdentCommon.ApoConfig.Enums.FilenameStartTypes.LatinName)
            {
                name = this.LatinName;
            }

            // Example: a 13-character name keeps only its first 10 characters.
            if (name.Length > 10)
            {
                name = name.Substring(0, 10);
            }

            // The pattern is "name__batch__yyyy-MM-dd_HH-mm-ss" with a 24-hour clock; two reports
            // with the same name and batch in the same second get the same file name.
            var fileName = FileIOHelper.ConvertToValidFilename($"{name}__{this.Batch}__{this.Date.ToString("yyyy-MM-dd_HH-mm-ss")}");

            return fileName;
        }

        /// <summary>
        /// CSV and PDF files go to the profile's archive year directory, while XML and label files
        /// go to its query directory.
        /// </summary>
        public string GetProtocolCsvFileName(ProfileManager profile_manager)
        {
            var filename = this.GetProtocolNameWithoutFileExtension(profile_manager);
            // Read recomputes this location as the parent of the XML's directory, which matches
            // only when the query directory sits directly inside the year directory.
            var year_dir = profile_manager.CurrentProfile.ArchiveYearDirPath;
            var full_filename = Path.Combine(year_dir, filename + ".csv");
            return full_filename;
        }

        /// <summary>
        /// The label file shares the XML's directory and base name, matching what Read rebuilds
        /// with ChangeExtension.
        /// </summary>
        public string GetProtocolLabelPrintFileName(ProfileManager profile_manager)
        {
            var filename = this.GetProtocolNameWithoutFileExtension(profile_manager);
            var query_dir = profile_manager.CurrentProfile.ArchiveQueryDirPath;
            var full_filename = Path.Combine(query_dir, filename + ".lab");
            return full_filename;
        }

        /// <summary>
        /// Same base name and year directory as the CSV, with a ".pdf" extension.
        /// </summary>
        public string GetProtocolPdfFileName(ProfileManager profile_manager)
        {
            var filename = this.GetProtocolNameWithoutFileExtension(profile_manager);
            var year_dir = profile_manager.CurrentProfile.ArchiveYearDirPath;
            var full_filename = Path.Combine(year_dir, filename + ".pdf");
            return full_filename;
        }

        /// <summary>
        /// Same base name and query directory as the label file, with a ".xml" extension.
        /// </summary>
        public string GetProtocolXmlFileName(ProfileManager profile_manager)
        {
            var filename = this.GetProtocolNameWithoutFileExtension(profile_manager);
            var query_dir = profile_manager.CurrentProfile.ArchiveQueryDirPath;
            var full_filename = Path.Combine(query_dir, filename + ".xml");
            return full_filename;
        }


        #endregion


        #region Create, Serialize and Deserialize


        /// <summary>
        /// A default report info object with data.
        /// </summary>
        /// <param name="analysis_type"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public static ReportInfo GetTestReportInfo(AnalysisType analysis_type, ProfileSettings profile = null)
        {
            // Only a null profile is replaced; the placeholder address strings are translated, and
            // every other profile setting keeps its default.
            profile ??= new ProfileSettings
            {
                Company = Catalog.GetString("Company name"),
                Street = Catalog.GetString("Street name and number"),
                Town = Catalog.GetString("City name and ZIP code"),
            };

            // Fixed placeholder values fill the sample; ExpireDate lies 180 days ahead and no
            // grace value is set, so MinExpiryDate returns that expiry date.
            var info = new ReportInfo
            {
                AnalysisType = analysis_type,
                Company = profile.Company,
                Street = profile.Street,
                Town = profile.Town,
                ReportCountry = profile.ReportCountry,
                BAKMarkingActivated = profile.IsBakMarkingUsable && profile.BakMarking.IsActive,
                BAKMarking = BAKMarkingState.NONE,
                DefaultName = Catalog.GetString("Selected substance name"),
                Batch = "ABCDEFG-1234567",
                CasNumber = "88888888",
                Producer = "Snake Oil Ltd.",
                ReferenceQuantityValue = 80000.ToString(),
                ReferenceQuantityUnit = ApoIdentCommon.ApoConfig.Enums.ReferenceQuantityTypes.MilliLitre,
                CorrectionFactor = 0.999.ToString(),
                Date = DateTime.Now,
                HasCustomerResult = false,
                ExpireDate = DateTime.Now.AddDays(180),
                Comment = Catalog.GetString("Comment"),
            };

            // The year modulo 100 is written without padding, so a year ending in 07 gives "7",
            // followed by "MMdd-HHmmss".
            info.TestId = (info.Date.Year % 100).ToString() + info.Date.ToString("MMdd-HHmmss");

            return info;
        }

        /// <summary>
        /// Methode writes the information in the xml node.
        /// </summary>
        /// <param name="info">Class with query meta data.</param>
        /// <param name="xml_file_path">Path to the xml file including the file name.</param>
        public static void Write(ReportInfo info, string xml_file_path)
        {
            try
            {
                // Relative paths resolve against the process's current directory before the
                // directory part is taken.
                var xml_path = Path.GetFullPath(xml_file_path);
                var query_dir = Path.GetDirectoryName(xml_path);

                if (!Directory.Exists(query_dir))
                {
                    // Creates the missing directory, including missing parents, and adds Hidden to
                    // the new directory's attributes; an existing directory keeps its attributes.
                    _ = Directory.CreateDirectory(query_dir).Attributes |= FileAttributes.Hidden;
                }

                // The XmlObject serializer writes the report data to the resolved path.
                var xml = new XmlObject();
                xml.Write(info, xml_path);

                if (info.HasGenericLabelPrint)
                {
                    // The label file path comes from the object itself, not from xml_file_path, so
                    // it must already be set when HasGenericLabelPrint is true.
                    DataSerializer.Write(info.LabelPrintForm, info.LabelPrintFileFullName);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in the label print file, is logged and passed on, so
                // callers know that the files were not saved.
                Console.WriteLine("Error while writing QueryMetadata; {0}", ex);
                // The rethrow keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Methode opens the xml file and read out the content.
        /// </summary>
        /// <param name="xml_filename">File name and path from the xml.</param>
        /// <returns></returns>
        public static ReportInfo Read(string xml_filename, Stream xml_stream = null)
        {
            // The full path is kept because the other file names are derived from it below.
            xml_filename = Path.GetFullPath(xml_filename);

            // The serializer is told which property name carries the culture stored in the file.
            var xml = new XmlObject
            {
                SerializationCulturePropertyName = "SerializedCulture"
            };

            ReportInfo info;

            // The file name is passed in both cases; a given stream is handed on to the
            // deserializer as well.
            if (xml_stream is null)
            {
                info = (ReportInfo)xml.Deserialize(xml_filename, typeof(ReportInfo), null);
            }
            else
            {
                info = (ReportInfo)xml.Deserialize(xml_filename, typeof(ReportInfo), xml_stream);
            }

            // Example: "<year>/<query>/name.xml" yields a PDF path "<year>/name.pdf" and, for
            // measurable reports, "<year>/name.csv".
            var name = Path.GetFileNameWithoutExtension(xml_filename);
            var directory = Path.GetDirectoryName(Path.GetDirectoryName(xml_filename));

            // These paths are always rebuilt from where the XML was found, replacing whatever
            // values deserialization produced.
            info.XmlFileFullName = xml_filename;
            info.PdfFileFullName = Path.Combine(directory, name + ".pdf");

            if (info.IsMeasurable)
            {
                info.CsvFileFullName = Path.Combine(directory, name + ".csv");
            }

            if (info.HasGenericLabelPrint)
            {
                // ChangeExtension adds the dot itself, so the label file sits next to the XML with
                // a ".lab" extension.
                info.LabelPrintFileFullName = Path.ChangeExtension(xml_filename, "lab");
            }

            return info;
        }

        /// <summary>
        /// Method converts the report info files in the archive directories of all profiles.
        /// </summary>
        public static void ConvertToMetaData2_0(AppControl control)
        {
            try
            {
                // The Where filter runs lazily inside the try, so only profiles whose archive
                // directory exists are converted.
                var directories = control.ProfileManager.AllProfiles.Values.Where(profile => Directory.Exists(profile.ArchiveDirPath));

                foreach (var directory in directories)
                {
                    // Each profile's archive directory is converted in turn; an exception escaping
                    // the inner method stops the remaining profiles.
                    ConvertToMetaData2_0(directory.ArchiveDirPath);
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and the error is not passed on to the
                // caller.
                Console.WriteLine("Error while converting spectra to query meta data: {0}", ex.Message);
            }
        }

        private static void ConvertToMetaData2_0(string directory)
        {
            // Matches directory names of exactly four characters made of "20" followed by two
            // digits.
            var regex = new Regex(@"^20\d\d$");
            var all_years = Directory.GetDirectories(directory);

            foreach (var year in all_years)
            {
                // Only year-named subdirectories of the archive directory are looked at.
                if (regex.Match(Path.GetFileName(year)).Success)
                {
                    // Old metadata files live in a ".QueryMetaData" subdirectory of each year
                    // directory.
                    var query_dir = Path.Combine(year, ".QueryMetaData");

                    if (File.Exists(query_dir))
                    {
                        // Every XML file in that directory is converted on its own.
                        var all_files = Directory.GetFiles(query_dir, "*.xml");

                        foreach (var file in all_files)
                        {
                            try
                            {
                                // Errors are caught per file, so one unreadable file does not stop
                                // the conversion of the others.
                                var info = ReadOldVersion(file);

                                // Files without the metadata root element are skipped and left
                                // unchanged.
                                if (info is null)
                                    continue;

                                // The record is stamped "1.0" and then overwrites the original
                                // file in the format Write produces.
                                info.ReportInfoVersion = "1.0";
                                Write(info, file);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Error while converting report info: File = {0}, message = {1}", file, ex.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses an old metadata file element by element and maps child elements to properties by
        /// name, filling in defaults for values that older files lack.
        /// </summary>
        private static ReportInfo ReadOldVersion(string file_name)
        {
            var info = new ReportInfo();

            // The file is read as UTF-8 and the reader is disposed when parsing ends.
            using (var reader = new StreamReader(file_name, Encoding.UTF8))
            {
                var xml = new XmlDocument();
                xml.Load(reader);

                bool containsCustomerResult = false;
                bool containsCountry = false;
                bool containsIsMeasurable = false;

                // Indexing an empty node list yields null rather than throwing, which the
                // following check handles.
                var node = xml.GetElementsByTagName(QUERY_TAG)[0];

                if (node is null)
                    return null;

                // Only the direct children of the first metadata element are read.
                foreach (XmlElement child_node in node.ChildNodes)
                {
                    // "Specimen" and "Latin" are old element names that map to DefaultName and
                    // LatinName.
                    if (child_node.Name == "Specimen")
                    {
                        info.DefaultName =
                            child_node.InnerText;
                        continue;
                    }

                    if (child_node.Name == "Latin")
                    {
                        info.LatinName =
                            child_node.InnerText;
                        continue;
                    }

                    // Public and non-public instance properties are compared with the element
                    // name; when an element name repeats, the later element's value wins.
                    foreach (var pi in info.GetType().GetProperties(BindingFlags.NonPublic
                                                                  | BindingFlags.Instance
                                                                  | BindingFlags.Public))
                    {
                        // Skipping deprecated fields
                        if (pi.Name == "Label" || pi.Name == "FileName")
                        {
                            continue;
                        }

                        // Names are compared with case sensitivity.
                        if (pi.Name == child_node.Name)
                        {
                            var converter = TypeDescriptor.GetConverter(pi.PropertyType);
                            // Invariant parsing means "0.999" reads as 0.999 whatever the current
                            // culture; text that cannot be converted throws, and the caller then
                            // skips that file.
                            var value = converter.ConvertFromInvariantString(child_node.InnerText);
                            pi.SetValue(info, value, null);

                            // Records which optional values the file carried, so the defaults
                            // below only fill real gaps.
                            switch (pi.Name)
                            {
                                case "CustomerResult":  containsCustomerResult = true; break;
                                case "ReportCountry":   containsCountry        = true; break;
                                case "IsMeasurable":    containsIsMeasurable   = true; break;
                            }
                        }
                    }
                }

                // Checked after the loop, so IsMatch has already been read no matter where it
                // appears in the file.
                if (!containsCustomerResult)
                {
                    info.CustomerResult = info.IsMatch;
                }

                // Files without a country entry are treated as German reports.
                if (!containsCountry)
                {
                    info.ReportCountry = ApoIdentCommon.ApoConfig.Enums.ReportCountryType.Germany;
                }

                // Files without IsMeasurable count as measurable only if a CSV with the same base
                // name exists.
                if (!containsIsMeasurable)
                {
                    var csv_filename = Path.GetFileNameWithoutExtension(file_name) + ".csv";
                    // The parent of the XML's directory is the year directory, where CSV files are
                    // stored.
                    var year_dir     = new FileInfo(file_name).Directory.Parent.FullName;
                    info.IsMeasurable = File.Exists(Path.Combine(year_dir, csv_filename));
                }
            }

            return info;
        }


        #endregion


        /// <remarks>
        /// Note: Never use DetailPlot when cloning a ReportInfo object! The cloned
        /// object will share the object DetailPlot with all other copies and this leads
        /// to unpredictable program behaviour.
        /// </remarks>
        public static Legacy.IDetailPlot DetailPlot { get; set; }
    }
}
