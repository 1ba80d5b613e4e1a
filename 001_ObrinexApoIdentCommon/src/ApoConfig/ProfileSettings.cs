/*
 * Stores one profile: its address data, archive location, report country, protocol exchange
 * settings and several display and validation flags, and reads and writes them as a Profile XML
 * element. Address data goes out in plain text and as a Base64 blob, and on reading the blob is
 * preferred, with fixed defaults when it is unreadable. Paths to the year, query, referencing and
 * per-locale metadata folders are built from ArchiveDirPath, and the auto-completion and substance
 * extension caches are loaded and saved through those paths. Every cache operation is skipped
 * while ArchiveMissing is true, which is its default until CheckMissingArchive finds the archive
 * directory. SettingsChanged compares against the stashed copy and also records in ArchiveChanged
 * whether the archive path itself moved.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.Internationalization;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;
using Obrinex.AnalysisModule.Identification;
using Obrinex.Common.I18n;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    // ####################################################################################
    // # CLASS
    // ####################################################################################
    public class ProfileSettings : SettingsTemplate<ProfileSettings>
    {
        public const string PROFILE_TAG          = "Profile";
        private const string COMPANY_TAG         = "Company";
        private const string STREET_TAG          = "Street";
        private const string TOWN_TAG            = "Town";
        private const string FILE_NAMES_TAG      = "FileNameStartsWith";
        private const string ARCHIVE_TAG         = "Archive";
        private const string COUNTRY_TAG         = "Country";
        private const string BAK_MARKING_ACTIVATED_TAG = "BAKMarkingActivated";
        private const string DIFFERENCE_TAG            = "Difference";
        private const string BASE64_ADDRESS_DATA_TAG   = "Base64AddressData";
        private const string MERGED_ADDITIONAL_DATA_TAG = "MergedAdditionalData";
        private const string ARCHIVE_CREATED_TAG  = "ArchiveCreated";
        private const string DONT_SHOW_NOT_MEASURABLE_DIALOG_TAG = "DontShowNotMeasurableDialog";
        private const string MANDATORY_FOR_ADD_TEST_TAG          = "MandatoryForAddTest";
        private const string PRINT_VALIDATION_WITHIN_PROTOCOL_TAG = "PrintValidationWithinProtocol";
        private const string CERTIFICATION_CONTROL_TAG           = "CertificationControl";
        private const string NAME_ATTRIBUTE      = "Name";

        public const string QUERY_METADATA_DIR_NAME = ".QueryMetaData";

        /// <summary>
        /// Each cache has its own try block, so one unreadable file does not stop the others from
        /// loading; failures are only written to the console. directory_changed is passed on to
        /// every loader.
        /// </summary>
        public void LoadCacheData(bool directory_changed)
        {
            if (ArchiveMissing)
                return;

            try
            {
                BakMarking.LoadAutoCompletion(BakAutoCompletionFilePath, directory_changed);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot read BakMarking: {0}", e);
            }

            try
            {
                GracePeriod.LoadAutoCompletion(GracePeriodAutoCompletionFilePath, directory_changed);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot read GracePeriod: {0}", e);
            }

            try
            {
                AdditionalTest.LoadAutoCompletion(AdditionalTestAutoCompletionFilePath, directory_changed);
                // This flag is set only when the load above succeeds, because both lines share the
                // same try block. It is true for any protocol other than ApoIdent.
                AdditionalTest.IsThirdPartyProtocol = ExchangeData.ProtocolType != ProtocolType.ApoIdent;
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot read AdditionalTest: {0}", e);
            }

            try
            {
                 ModelExtension.LoadExtension(ModelClassExtensionFilePath, directory_changed);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot read SubstanceExtension: {0}", e);
            }
        }

        /// <summary>
        /// Saves the three auto-completion caches independently, each failure logged and skipped.
        /// The substance extension is saved separately by SaveModelExtension.
        /// </summary>
        public void SaveCacheData()
        {
            if (ArchiveMissing)
                return;

            try
            {
                BakMarking.SaveAutoCompletion(BakAutoCompletionFilePath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot write BakMarking: {0}", e);
            }

            try
            {
                GracePeriod.SaveAutoCompletion(GracePeriodAutoCompletionFilePath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot write GracePeriod: {0}", e);
            }

            try
            {
                AdditionalTest.SaveAutoCompletion(AdditionalTestAutoCompletionFilePath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot write AdditionalTest: {0}", e);
            }
        }

        public void SaveModelExtension()
        {
            if (ArchiveMissing)
                return;

            try
            {
                ModelExtension.SaveExtension(ModelClassExtensionFilePath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot write SubstanceExtension: {0}", e);
            }
        }

        public void ResetAutpCompletionsInitialValues()
        {
            BakMarking.Reset();
            AdditionalTest.Reset();
            GracePeriod.Reset();
        }

        /// <summary>
        /// substance must not be null, since its BAKMarking is read. BAK marking starts from the
        /// substance's own value, the grace period from a fresh entry, and the additional test from
        /// an empty string.
        /// </summary>
        public void SetAutpCompletionsInitialValues(IdentSubstance substance)
        {
            BakMarking.SetInitialValue(substance, substance.BAKMarking);
            GracePeriod.SetInitialValue(substance, new GracePeriodEntry());
            AdditionalTest.SetInitialValue(substance, string.Empty);
        }

        /// <summary>
        /// Counts classifications, not substances, so a classification with no substances still
        /// makes this true.
        /// </summary>
        public bool HasSubstances
        {
            get { return ModelExtension.ModelClass.Classifications.Count > 0; }
        }

        public bool HasVisibleSubstances
        {
            // Flattens the substances of every classification and is true as soon as one is
            // visible. For example, two classifications holding only hidden substances give false.
            get { return ModelExtension.ModelClass.Classifications.SelectMany(c => c.Substances).Any(s => s.IsVisible); }
        }


        /// <summary>
        /// These defaults are looked up in the catalog on each access, so they follow the current
        /// UI language.
        /// </summary>
        public static string DEFAULT_NAME
        {
            get { return Catalog.GetString("Demo profile"); }
        }

        public static string DEFAULT_COMPANY
        {
            get { return Catalog.GetString("Unknown organization"); }
        }

        public static string DEFAULT_STREET
        {
            get { return Catalog.GetString("Unknown street"); }
        }

        public static string DEFAULT_TOWN
        {
            get { return Catalog.GetString("Unknown location"); }
        }

        public static readonly string DEFAULT_CUSTOMER_NUMBER = "00000";

        /// <summary>
        /// Static and shared by every profile: when the Base64 element is absent, Read continues
        /// with the plain-text address elements only if this is true.
        /// </summary>
        public static bool AutoConvertToBase64 = false;

        // ----------------------------------------------------------------------------------
        // PUBLIC - PROPERTIES
        // ----------------------------------------------------------------------------------

        public BakMarking BakMarking { get; private set; } = new BakMarking();

        public AdditionalTest AdditionalTest { get; private set; } = new AdditionalTest();

        public GracePeriod GracePeriod { get; private set; } = new GracePeriod();

        public ModelExtension ModelExtension { get; private set; } = new ModelExtension();

        public bool PrintValidationWhitinProtocol { get; set; } = true;

        /// <summary>
        /// Starts as true, so the cache methods do nothing until CheckMissingArchive has seen the
        /// directory.
        /// </summary>
        public bool ArchiveMissing { get; set; } = true;

        public bool CertificationControl { get; set; } = true;

        // ----------------------------------------------------------------------------------
        // PUBLIC - METHODS
        // ----------------------------------------------------------------------------------

        public ProfileSettings()
            : base()
        {
        }

        public ProfileSettings(XmlNode profile_node)
            : base(profile_node)
        {
        }

        /// <summary>
        /// Resets every value that Read may override. Flags not reset here keep their property
        /// initializers, for example PrintValidationWhitinProtocol and CertificationControl are
        /// true.
        /// </summary>
        override protected void Init(XmlNode parent_node = null)
        {
            Name               = string.Empty;
            CustomerNumber     = string.Empty;
            Company            = string.Empty;
            Street             = string.Empty;
            Town               = string.Empty;
            ArchiveDirPath     = string.Empty;
            FileNameStart      = FilenameStartTypes.SubstanceName;
            ExchangeData       = new DataExchangeApoIdent();
            ReportCountry      = I18n.GetDefaultReportCountry();
            BakMarking.IsActive    = false;
            ShowDifference     = false;
            IgnoreMissingArchive = false;

            base.Init(parent_node);
        }

        override protected void Read(XmlNode parent_node)
        {
            try
            {
                // A profile without a Name attribute keeps all its Init defaults, because the
                // return skips every element below.
                Name = parent_node.Attributes[NAME_ATTRIBUTE].Value;
            }
            catch (Exception)
            {
                return;
            }
            // ----------------------------------------------------------------------------------
            //  BASE64 handling
            string[] base64_data = null;
            try
            {
                // The XmlNodeList indexer gives null when nothing matches, so a missing element
                // leaves base64_data null. A present but undecodable element goes to the catch
                // instead.
                XmlNode base64_node = parent_node.SelectNodes(BASE64_ADDRESS_DATA_TAG)[0];
                if (base64_node != null)
                {
                    base64_data = (string[])Base64AddressData.Decode(base64_node.InnerText);
                    // Six entries are required, in this order: customer number, company, street,
                    // town, creator, timestamp.
                    if (base64_data.Length < 6)
                        throw new Exception(Catalog.GetString("Invalid number of entries in decoded address data."));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine("Using default address data.");
                // A bad blob falls back to defaults stamped with the current time, not to the
                // plain-text elements.
                base64_data = new string[6];
                base64_data[0] = DEFAULT_CUSTOMER_NUMBER;
                base64_data[1] = DEFAULT_COMPANY;
                base64_data[2] = DEFAULT_STREET;
                base64_data[3] = DEFAULT_TOWN;
                base64_data[4] = ProfileManager.APO_IDENT_NAME;
                base64_data[5] = System.DateTime.Now.ToString(CultureInfo.InvariantCulture);
            }

            if (base64_data != null)
            {
                try
                {
                    CustomerNumber            = base64_data[0];
                    Company                   = base64_data[1];
                    Street                    = base64_data[2];
                    Town                      = base64_data[3];
                    Base64ConversionCreator   = base64_data[4];
                    // The assignments run in order, so a timestamp that will not parse leaves the
                    // first five values set and Base64ConversionTimestamp null.
                    Base64ConversionTimestamp = DateTime.Parse(base64_data[5], CultureInfo.InvariantCulture);
                }
                catch (Exception xe)
                {
                    Console.WriteLine("Cannot decode address data: " + xe.Message);
                }
            }
            else
            {
                // With no Base64 element and conversion off, this return also skips the archive
                // path, country and every flag below, so all of them keep their Init defaults.
                if (!AutoConvertToBase64)
                    return;

                CustomerNumber = DEFAULT_CUSTOMER_NUMBER;
                // fallback to plain text data
                try
                {
                    // A missing element gives a null node and a NullReferenceException that is
                    // swallowed, so the field stays an empty string; the same applies to the reads
                    // that follow.
                    XmlNode company_node = parent_node.SelectNodes(COMPANY_TAG)[0];
                    Company = company_node.InnerText;
                }
                catch (Exception)
                {
                }
                try
                {
                    XmlNode street_node = parent_node.SelectNodes(STREET_TAG)[0];
                    Street = street_node.InnerText;
                }
                catch (Exception)
                {
                }
                try
                {
                    XmlNode town_node = parent_node.SelectNodes(TOWN_TAG)[0];
                    Town = town_node.InnerText;
                }
                catch (Exception)
                {
                }
            }
            try
            {
                XmlNode archive_node = parent_node.SelectNodes(ARCHIVE_TAG)[0];
                ArchiveDirPath = archive_node.InnerText;
            }
            catch (Exception)
            {
            }
            try
            {
                XmlNode country_node = parent_node.SelectNodes(COUNTRY_TAG)[0];
                // The element is parsed case-insensitively and then mapped to its country-specific
                // variant. Any failure keeps I18n.GetDefaultReportCountry() from Init.
                ReportCountry = (ReportCountryType)Enum.Parse(typeof(ReportCountryType),
                                                              country_node.InnerText,
                                                              true);
                ReportCountry = I18n.GetCountrySpecificReportCountry(ReportCountry);
            }
            catch (Exception)
            {
            }
            try
            {
                XmlNode value_node = parent_node.SelectNodes(BAK_MARKING_ACTIVATED_TAG)[0];
                BakMarking.IsActive = bool.Parse(value_node.InnerText);
            }
            catch (Exception)
            {
            }
            try
            {
                XmlNode value_node = parent_node.SelectNodes(DIFFERENCE_TAG)[0];
                ShowDifference = bool.Parse(value_node.InnerText);
            }
            catch (Exception)
            {
            }
            try
            {
                XmlNode value_node = parent_node.SelectNodes("ReportManagement")[0];
                // Any failure keeps the DataExchangeApoIdent instance created in Init.
                ExchangeData = DataExchange.ReadFromConfig(value_node);
            }
            catch (Exception)
            {
            }
            try
            {
                XmlNode value_node = parent_node.SelectNodes(FILE_NAMES_TAG)[0];
                FileNameStart = (FilenameStartTypes)Enum.Parse(typeof(FilenameStartTypes),
                                                               value_node.InnerText,
                                                               true);
            }
            catch (Exception)
            {
            }
            try
            {
                XmlNode value_node = parent_node.SelectNodes(DONT_SHOW_NOT_MEASURABLE_DIALOG_TAG)[0];
                // bool.Parse accepts "True" or "False" in any case. A missing or invalid value
                // keeps the current default, false here and true for the print-validation and
                // certification flags.
                DontShowNotMeasurableDialogAgain = bool.Parse(value_node.InnerText);
            }
            catch (Exception)
            {
            }
            try
            {
                XmlNode value_node = parent_node.SelectNodes(MANDATORY_FOR_ADD_TEST_TAG)[0];
                AdditionalTest.IsMandatoryForComplementaryTest = bool.Parse(value_node.InnerText);
            }
            catch (Exception)
            {
            }
            try
            {
                XmlNode value_node = parent_node.SelectNodes(PRINT_VALIDATION_WITHIN_PROTOCOL_TAG)[0];
                PrintValidationWhitinProtocol = bool.Parse(value_node.InnerText);
            }
            catch (Exception)
            {
            }
            try
            {
                XmlNode value_node = parent_node.SelectNodes(CERTIFICATION_CONTROL_TAG)[0];
                CertificationControl = bool.Parse(value_node.InnerText);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the address both in plain text and as a Base64 blob with six entries in the order
        /// Read expects. ArchiveMissing, IgnoreMissingArchive and DontShowHintMessageAgain are not
        /// written, so after a reload they start from their defaults.
        /// </summary>
        public override void WriteToXml(XmlDocument doc, XmlNode parent)
        {
            XmlNode profile_node = doc.CreateElement(PROFILE_TAG);
            parent.AppendChild(profile_node);
            XmlAttribute name_attribute = doc.CreateAttribute(NAME_ATTRIBUTE);
            name_attribute.Value = Name;
            profile_node.Attributes.Append(name_attribute);

            // ----------------------------------------------------------------------------------
            // Company fields
            XmlNode company_node = doc.CreateElement(COMPANY_TAG);
            company_node.InnerText = Company;
            profile_node.AppendChild(company_node);
            XmlNode street_node = doc.CreateElement(STREET_TAG);
            street_node.InnerText = Street;
            profile_node.AppendChild(street_node);
            XmlNode town_node = doc.CreateElement(TOWN_TAG);
            town_node.InnerText = Town;
            profile_node.AppendChild(town_node);

            // BASE64NODE
            string[] base64_data = new String[] { CustomerNumber,
                                                  Company,
                                                  Street,
                                                  Town,
                                                  Base64ConversionCreator ?? ProfileManager.APO_IDENT_NAME,
                                                  Base64ConversionTimestamp?.ToString(CultureInfo.InvariantCulture)
                                                    ?? System.DateTime.Now.ToString(CultureInfo.InvariantCulture) };
            XmlNode base64_node = doc.CreateElement(BASE64_ADDRESS_DATA_TAG);
            base64_node.InnerText = Base64AddressData.Encode(base64_data);
            profile_node.AppendChild(base64_node);

            // ----------------------------------------------------------------------------------
            // Archive path
            XmlNode archive_node = doc.CreateElement(ARCHIVE_TAG);
            archive_node.InnerText = ArchiveDirPath;
            profile_node.AppendChild(archive_node);

            // ----------------------------------------------------------------------------------
            // Exchange data parameters
            ExchangeData.WriteToXml(doc, profile_node);

            // ----------------------------------------------------------------------------------
            // Country
            XmlNode country_node = doc.CreateElement(COUNTRY_TAG);
            country_node.InnerText = ReportCountry.ToString();
            profile_node.AppendChild(country_node);

            // ----------------------------------------------------------------------------------
            // bak marking
            XmlNode bak_marking_node = doc.CreateElement(BAK_MARKING_ACTIVATED_TAG);
            bak_marking_node.InnerText = BakMarking.IsActive.ToString();
            profile_node.AppendChild(bak_marking_node);
            XmlNode show_difference_node = doc.CreateElement(DIFFERENCE_TAG);
            show_difference_node.InnerText = ShowDifference.ToString();
            profile_node.AppendChild(show_difference_node);

            // ----------------------------------------------------------------------------------
            // InitalFileNames
            XmlNode file_names_node = doc.CreateElement(FILE_NAMES_TAG);
            file_names_node.InnerText = FileNameStart.ToString();
            profile_node.AppendChild(file_names_node);

            // ----------------------------------------------------------------------------------
            // Do not show again flags
            XmlNode dont_show_not_measureable_dialog_node = doc.CreateElement(DONT_SHOW_NOT_MEASURABLE_DIALOG_TAG);
            dont_show_not_measureable_dialog_node.InnerText = DontShowNotMeasurableDialogAgain.ToString();
            profile_node.AppendChild(dont_show_not_measureable_dialog_node);

            // ----------------------------------------------------------------------------------
            // Config values for the auto completion
            XmlNode mandatory_for_add_test_node = doc.CreateElement(MANDATORY_FOR_ADD_TEST_TAG);
            mandatory_for_add_test_node.InnerText = AdditionalTest.IsMandatoryForComplementaryTest.ToString();
            profile_node.AppendChild(mandatory_for_add_test_node);

            // ----------------------------------------------------------------------------------
            // Print validation withing protocol flag
            XmlNode print_validation_within_protocol_tag = doc.CreateElement(PRINT_VALIDATION_WITHIN_PROTOCOL_TAG);
            print_validation_within_protocol_tag.InnerText = PrintValidationWhitinProtocol.ToString();
            profile_node.AppendChild(print_validation_within_protocol_tag);

            // ----------------------------------------------------------------------------------
            // Certification control flag
            XmlNode certification_control_tag = doc.CreateElement(CERTIFICATION_CONTROL_TAG);
            certification_control_tag.InnerText = CertificationControl.ToString();
            profile_node.AppendChild(certification_control_tag);
        }

        /// <summary>
        /// ExchangeData, BakMarking and AdditionalTest are copied. ModelExtension and GracePeriod
        /// are the same instances as in the original, so a change to them shows in both objects.
        /// </summary>
        public override ProfileSettings Clone()
        {
            var clone =  new ProfileSettings
            {
                Name                             = Name,
                CustomerNumber                   = CustomerNumber,
                Company                          = Company,
                Street                           = Street,
                Town                             = Town,
                Base64ConversionCreator          = Base64ConversionCreator,
                Base64ConversionTimestamp        = Base64ConversionTimestamp,
                FileNameStart                    = FileNameStart,
                ArchiveDirPath                   = ArchiveDirPath,
                ExchangeData                     = ExchangeData.Clone(ExchangeData.ProtocolType),
                ReportCountry                    = ReportCountry,
                ShowDifference                   = ShowDifference,
                IgnoreMissingArchive             = IgnoreMissingArchive,
                DontShowNotMeasurableDialogAgain = DontShowNotMeasurableDialogAgain,
                PrintValidationWhitinProtocol    = PrintValidationWhitinProtocol,
                ArchiveMissing                   = ArchiveMissing,
                DontShowHintMessageAgain         = DontShowHintMessageAgain,
                CertificationControl             = CertificationControl,
                ModelExtension                   = ModelExtension,
                
                BakMarking                       = BakMarking.Clone(),
                AdditionalTest                   = AdditionalTest.Clone(),
                GracePeriod                      = GracePeriod,
            };

            return clone;
        }

        /// <summary>
        /// ArchiveChanged is cleared first and set only when there is no stash or the archive path
        /// differs. The archive check comes before the other comparisons, which return early, so
        /// the flag stays accurate.
        /// </summary>
        protected override bool SettingsChanged()
        {
            ArchiveChanged = false;

            if (Stashed == null)
            {
                ArchiveChanged = true;
                return true;
            }

            if (Stashed.ArchiveDirPath != ArchiveDirPath)
            {
                ArchiveChanged = true;
                return true;
            }

            if (Stashed.Name != Name)
                return true;
            if (Stashed.ExchangeData.ProtocolType != ExchangeData.ProtocolType)
                return true;
            if (Stashed.ExchangeData.WorkingDirPath != ExchangeData.WorkingDirPath)
                return true;
            if (Stashed.ReportCountry != ReportCountry)
                return true;
            // Only the effective state is compared. For example, with ReportCountry Austria,
            // switching BakMarking.IsActive from true to false is not a change, because both sides
            // evaluate to false.
            if ((Stashed.IsBakMarkingUsable && Stashed.BakMarking.IsActive) != (IsBakMarkingUsable && BakMarking.IsActive))
                return true;
            if (Stashed.AdditionalTest.IsMandatoryForComplementaryTest != AdditionalTest.IsMandatoryForComplementaryTest)
                return true;
            
            // Address fields, FileNameStart, ShowDifference and the dialog and printing flags are
            // not compared, so changing only those reports no change.
            return false;
        }

        /// <summary>
        /// Usable only for Germany with the Obrinex protocol.
        /// </summary>
        public bool IsBakMarkingUsable
        {
            get
            {
                if (ReportCountry != ReportCountryType.Germany)
                    return false;
                if (ExchangeData.ProtocolType != ProtocolType.ApoIdent)
                    return false;

                return true;
            }
        }

        // ----------------------------------------------------------------------------------
        // PUBLIC - PROPERTIES
        // ----------------------------------------------------------------------------------

        public string Name { get; set; }
        public string CustomerNumber { get; set; }
        public string Company { get; set; }
        public string Street { get; set; }
        public string Town { get; set; }
        public string Base64ConversionCreator { get; set; }
        public System.DateTime? Base64ConversionTimestamp { get; set; }

        public FilenameStartTypes FileNameStart { get; set; }

        public string ArchiveDirPath { get; set; }
        public string ArchiveYearDirPath
        {
            // The current year is taken at every access as a four-digit folder name, so the path
            // moves when the year changes.
            get { return Path.Combine(ArchiveDirPath, DateTime.Now.ToString("yyyy")); }
        }

        public string ArchiveReferencingDirPath
        {
            get { return Path.Combine(ArchiveDirPath, ".Referencing"); }
        }

        public string ArchiveQueryDirPath
        {
            // Sits under the current year's folder, not under the archive root.
            get { return Path.Combine(ArchiveYearDirPath, QUERY_METADATA_DIR_NAME); }
        }

        public string LocalizedMetaDirPath
        {
            // Each UI locale gets its own folder under ".meta", so the cache files below are kept
            // separately per language.
            get { return Path.Combine(ArchiveDirPath, ".meta", CatalogLocale.GetLocaleType().ToString()); }
        }

        public DataExchange ExchangeData { get; set; }

        public ReportCountryType ReportCountry { get; set; }

        public bool ShowDifference { get; set; }

        public bool IgnoreMissingArchive { get; set; }

        public bool DontShowNotMeasurableDialogAgain { get; set; }

        public string ModelClassExtensionFilePath
        {
            get { return Path.Combine(LocalizedMetaDirPath, "user_defined_substances.xml"); }
        }

        public string AdditionalTestAutoCompletionFilePath
        {
            get { return Path.Combine(LocalizedMetaDirPath, "additional_test_auto_completion.xml"); }
        }

        public string BakAutoCompletionFilePath
        {
            get { return Path.Combine(LocalizedMetaDirPath, "bak_auto_completion.xml"); }
        }

        public string GracePeriodAutoCompletionFilePath
        {
            get { return Path.Combine(LocalizedMetaDirPath, "grace_period_auto_completion.xml"); }
        }

        public bool ArchiveChanged { get; set; }

        public bool DontShowHintMessageAgain { get; set; }

        public void CheckMissingArchive()
        {
            // Directory.Exists is false for an empty or inaccessible path, so a profile with no
            // archive configured counts as missing.
            ArchiveMissing = !Directory.Exists(ArchiveDirPath);
        }

        /// <summary>
        /// The parent of LocalizedMetaDirPath is the ".meta" folder. It is marked hidden only when
        /// this call creates it, then the locale subfolder is created if needed.
        /// </summary>
        public void CreateMetadataDir()
        {
            // hide meta dir
            var parent_meta_path = System.IO.Path.GetDirectoryName(LocalizedMetaDirPath);
            if (!Directory.Exists(parent_meta_path))
            {
                // ensure that .meta always exists, otherwise it might fail on linux samba mounts
                Directory.CreateDirectory(parent_meta_path).Attributes |= FileAttributes.Hidden;
            }
            if (!Directory.Exists(LocalizedMetaDirPath))
                Directory.CreateDirectory(LocalizedMetaDirPath);
        }
    }
}
