/*
 * Base for the settings of a module that runs either locally or at a custom address. It holds the
 * connection target, locale, update flags, classifier lists and two dates, and converts them to
 * and from child elements of an XML node. Construction runs Init, which sets every default and
 * then, through SettingsTemplate, calls Read when a node is given, so a tag that is missing or
 * fails to parse keeps its default. Subclasses supply GetInstance for Clone and RemotePort for the
 * port. RemoteAddress and SettingsChanged branch on ModuleLocation, which decides whether Url and
 * TcpPort matter.
 */
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.Common.I18n;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    /// <summary>
    /// Passing RemoteSettings as T types Clone and Stashed to this base, so the stash comparison
    /// can read these properties on any subclass.
    /// </summary>
    public abstract class RemoteSettings : SettingsTemplate<RemoteSettings>
    {
        #region -------------------------------------------------------- Constants

        public static readonly string URL_TAG = "Url";
        public static readonly string TCP_PORT_TAG = "Tcp";
        public static readonly string ARCHIVE_DOKU_TAG = "ArchiveDocu";
        public static readonly string REMEMBER_UPDATE_INFO_TAG = "RememberUpdateInfo";
        public static readonly string LOCALE_TAG = "Location";
        public static readonly string TEST_VERSION_TAG = "TestVersion";
        public static readonly string UPDATE_VALIDATION_DOCU_TAG = "UpdateValidationDocu";
        public static readonly string UPDATE_OTHER_PDFS_TAG = "UpdateSubstancePdfs";
        public static readonly string UPDATE_CERTIFICATE_TAG = "UpdateCertificate";
        public static readonly string UPDATE_IM_LICENSE_TAG = "UpdateIMLicenseText";
        public static readonly string UPDATE_ADDITIONAL_TESTS_PDFS_TAG = "UpdateAdditionalTestsPdfs";
        public static readonly string VALIDATED_CLASSIFIER_TAG = "ValidatedClassifier";
        public static readonly string ADDITIONAL_TESTED_CLASSIFIER_TAG = "AdditionalTestedClassifier";
        public static readonly string MANAGED_CLASSIFIER_TAG = "ManagedClassifier";
        public static readonly string IS_APO_IDENT_2_1_TAG = "IsApoIdent_2_1";
        public static readonly string INSTALL_DATE_TAG = "InstallDate";

        #endregion




        #region ----------------------------------------------------- Constructor

        public RemoteSettings() : base()
        { }


        public RemoteSettings(XmlNode parent_node) : base(parent_node)
        { }


        /// <summary>
        /// Calls Init without a node, so every property set there returns to its default and
        /// nothing is read.
        /// </summary>
        public void Reset()
        {
            Init();
        }

        /// <summary>
        /// The defaults must be set before base.Init, because base.Init is what calls Read; in the
        /// other order the defaults would overwrite the parsed values. The sets are created here
        /// and Read only adds to them, so it is this fresh Init that keeps classifiers from an
        /// earlier read out of the lists.
        /// </summary>
        protected override void Init(XmlNode parent_node = null)
        {
            ModuleLocation = RemoteModuleLocationTypes.Local;
            Url = string.Empty;
            TcpPort = -1;
            ModuleVersion = string.Empty;
            ServerSuffix = string.Empty;
            Locale = CatalogLocale.LocaleType.EnglishUS;

            // ReleaseExpirationTime and InstallDate start at DateTime.MaxValue until an element
            // sets them.
            ReleaseExpirationTime = DateTime.MaxValue;

            UpdateValidationPdfs = false;
            UpdateSubstancePdfs = false;
            UpdateUpdateCertificate = false;
            UpdateAdditionalTestsPdfs = false;
            UpdateLicenseText = false;

            ValidatedClassifiers = new SortedSet<string>();
            AdditionalTestedClassifiers = new SortedSet<string>();
            ManagedClassifiers = new SortedSet<string>();

            // TestVersion stays null until a TestVersion element is read, which lets WriteToXml
            // leave that element out.
            TestVersion = null;
            IsApoIdent_2_1 = false;

            InstallDate = DateTime.MaxValue;

            base.Init(parent_node);
        }


        /// <summary>
        /// Each value has its own try block, so one missing or malformed element does not stop the
        /// others from being read. SelectNodes(tag)[0] returns null when the element is absent, and
        /// the InnerText access that follows throws into the empty catch.
        /// </summary>
        protected override void Read(XmlNode parent_node)
        {
            try
            {
                XmlNode url_node = parent_node.SelectNodes(URL_TAG)[0];
                Url = url_node.InnerText;
            }
            catch (Exception) { }

            try
            {
                XmlNode tcp_port_node = parent_node.SelectNodes(TCP_PORT_TAG)[0];
                // int.Parse rejects empty or non-numeric text, which leaves TcpPort at -1.
                TcpPort = int.Parse(tcp_port_node.InnerText);
            }
            catch (Exception) { }

            try
            {
                XmlNode locale_node = parent_node.SelectNodes(LOCALE_TAG)[0];
                // Unlike the module location in QuantifierModuleSettings, the locale is parsed
                // case-sensitively, so the text must match the enum name as ToString writes it.
                Locale = (CatalogLocale.LocaleType)(Enum.Parse(typeof(CatalogLocale.LocaleType), locale_node.InnerText));
            }
            catch (Exception) { }


            try
            {
                XmlNode rem_expire_node = parent_node.SelectNodes(REMEMBER_UPDATE_INFO_TAG)[0];
                // Parsed with the invariant culture to match how WriteToXml formats the value, so
                // reading does not depend on the machine's regional settings.
                ReleaseExpirationTime = DateTime.Parse(rem_expire_node.InnerText, CultureInfo.InvariantCulture);
            }
            catch (Exception) { }


            try
            {
                XmlNode base_node = parent_node.SelectNodes(UPDATE_VALIDATION_DOCU_TAG)[0];
                UpdateValidationPdfs = bool.Parse(base_node.InnerText);
            }
            catch (Exception) { }

            try
            {
                XmlNode base_node = parent_node.SelectNodes(UPDATE_OTHER_PDFS_TAG)[0];
                UpdateSubstancePdfs = bool.Parse(base_node.InnerText);
            }
            catch (Exception) { }

            try
            {
                XmlNode base_node = parent_node.SelectNodes(UPDATE_CERTIFICATE_TAG)[0];
                UpdateUpdateCertificate = bool.Parse(base_node.InnerText);
            }
            catch (Exception) { }

            try
            {
                XmlNode base_node = parent_node.SelectNodes(UPDATE_IM_LICENSE_TAG)[0];
                UpdateLicenseText = bool.Parse(base_node.InnerText);
            }
            catch (Exception)
            {
                // Unlike the other flags, a missing or unparsable license element turns this flag
                // on instead of keeping the false default.
                UpdateLicenseText = true;
            }


            try
            {
                XmlNode base_node = parent_node.SelectNodes(UPDATE_ADDITIONAL_TESTS_PDFS_TAG)[0];
                UpdateAdditionalTestsPdfs = bool.Parse(base_node.InnerText);
            }
            catch (Exception) { }

            try
            {
                // Every matching element is added. Because the target is a SortedSet, a repeated
                // id is stored once and the ids are written back in sorted order.
                foreach (XmlNode node in parent_node.SelectNodes(VALIDATED_CLASSIFIER_TAG))
                {
                    ValidatedClassifiers.Add(node.InnerText);
                }
            }
            catch (Exception) { }

            try
            {
                foreach (XmlNode node in parent_node.SelectNodes(ADDITIONAL_TESTED_CLASSIFIER_TAG))
                {
                    AdditionalTestedClassifiers.Add(node.InnerText);
                }
            }
            catch (Exception) { }

            try
            {
                // When several TestVersion elements exist, each overwrites the previous one, so
                // the last wins. A parse failure stops the loop at that element and keeps whatever
                // was set before it.
                foreach (XmlNode node in parent_node.SelectNodes(TEST_VERSION_TAG))
                {
                    TestVersion = bool.Parse(node.InnerText);
                }
            }
            catch (Exception) { }


            try
            {
                foreach (XmlNode node in parent_node.SelectNodes(MANAGED_CLASSIFIER_TAG))
                {
                    ManagedClassifiers.Add(node.InnerText);
                }
            }
            catch (Exception) { }


            try
            {
                XmlNode base_node = parent_node.SelectNodes(IS_APO_IDENT_2_1_TAG)[0];
                IsApoIdent_2_1 = bool.Parse(base_node.InnerText);
            }
            catch (Exception) { }

            try
            {
                XmlNode release_expire_node = parent_node.SelectNodes(INSTALL_DATE_TAG)[0];
                InstallDate = DateTime.Parse(release_expire_node.InnerText, CultureInfo.InvariantCulture);
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Writes directly under parent without a wrapper element; subclasses create the wrapper
        /// and pass it in. Read looks each tag up by name, so the order of the elements here does
        /// not matter to it.
        /// </summary>
        public override void WriteToXml(XmlDocument doc, XmlNode parent)
        {
            XmlNode url_node = doc.CreateElement(URL_TAG);
            url_node.InnerText = Url;
            parent.AppendChild(url_node);


            XmlNode tcp_node = doc.CreateElement(TCP_PORT_TAG);
            tcp_node.InnerText = TcpPort.ToString();
            parent.AppendChild(tcp_node);


            XmlNode locale_node = doc.CreateElement(LOCALE_TAG);
            locale_node.InnerText = Locale.ToString();
            parent.AppendChild(locale_node);


            XmlNode expire_update_node = doc.CreateElement(REMEMBER_UPDATE_INFO_TAG);
            // Formatted with the invariant culture so that Read can parse it back with the same
            // culture.
            expire_update_node.InnerText = ReleaseExpirationTime.ToString(CultureInfo.InvariantCulture);
            parent.AppendChild(expire_update_node);


            XmlNode upd_base_node = doc.CreateElement(UPDATE_VALIDATION_DOCU_TAG);
            upd_base_node.InnerText = UpdateValidationPdfs.ToString();
            parent.AppendChild(upd_base_node);

            XmlNode upd_subst_node = doc.CreateElement(UPDATE_OTHER_PDFS_TAG);
            upd_subst_node.InnerText = UpdateSubstancePdfs.ToString();
            parent.AppendChild(upd_subst_node);

            XmlNode upd_cert_node = doc.CreateElement(UPDATE_CERTIFICATE_TAG);
            upd_cert_node.InnerText = UpdateUpdateCertificate.ToString();
            parent.AppendChild(upd_cert_node);

            XmlNode upd_license_node = doc.CreateElement(UPDATE_IM_LICENSE_TAG);
            upd_license_node.InnerText = UpdateLicenseText.ToString();
            parent.AppendChild(upd_license_node);

            XmlNode upd_addition_node = doc.CreateElement(UPDATE_ADDITIONAL_TESTS_PDFS_TAG);
            upd_addition_node.InnerText = UpdateAdditionalTestsPdfs.ToString();
            parent.AppendChild(upd_addition_node);


            foreach (string classifier_id in ValidatedClassifiers)
            {
                XmlNode classifier_node = doc.CreateElement(VALIDATED_CLASSIFIER_TAG);
                classifier_node.InnerText = classifier_id;
                parent.AppendChild(classifier_node);
            }

            foreach (string classifier_id in AdditionalTestedClassifiers)
            {
                XmlNode classifier_node = doc.CreateElement(ADDITIONAL_TESTED_CLASSIFIER_TAG);
                classifier_node.InnerText = classifier_id;
                parent.AppendChild(classifier_node);
            }

            // Null means unset, so the element is left out and a later Read keeps TestVersion
            // null.
            if (TestVersion != null)
            {
                XmlNode version_test_node = doc.CreateElement(TEST_VERSION_TAG);
                version_test_node.InnerText = TestVersion.ToString();
                parent.AppendChild(version_test_node);
            }


            foreach (string classifier_id in ManagedClassifiers)
            {
                XmlNode classifier_node = doc.CreateElement(MANAGED_CLASSIFIER_TAG);
                classifier_node.InnerText = classifier_id;
                parent.AppendChild(classifier_node);
            }


            XmlNode apo_ident_2_1_node = doc.CreateElement(IS_APO_IDENT_2_1_TAG);
            apo_ident_2_1_node.InnerText = IsApoIdent_2_1.ToString();
            parent.AppendChild(apo_ident_2_1_node);


            XmlNode install_date_node = doc.CreateElement(INSTALL_DATE_TAG);
            install_date_node.InnerText = InstallDate.ToString(CultureInfo.InvariantCulture);
            parent.AppendChild(install_date_node);
        }




        protected abstract RemoteSettings GetInstance();

        /// <summary>
        /// GetInstance builds the subclass through its parameterless constructor, so the new object
        /// starts from the Init defaults before these values are copied over. The three sets are
        /// copied into new SortedSets, so later changes to the clone's lists do not touch this
        /// instance.
        /// </summary>
        public override RemoteSettings Clone()
        {
            var task_new = GetInstance();

            task_new.ModuleLocation = ModuleLocation;
            task_new.Url = Url;
            task_new.TcpPort = TcpPort;
            task_new.ModuleVersion = ModuleVersion;
            task_new.ServerSuffix = ServerSuffix;

            task_new.Locale = Locale;

            task_new.ReleaseExpirationTime = ReleaseExpirationTime;

            task_new.UpdateValidationPdfs = UpdateValidationPdfs;
            task_new.UpdateSubstancePdfs = UpdateSubstancePdfs;
            task_new.UpdateLicenseText = UpdateLicenseText;
            task_new.UpdateUpdateCertificate = UpdateUpdateCertificate;
            task_new.UpdateAdditionalTestsPdfs = UpdateAdditionalTestsPdfs;

            task_new.ValidatedClassifiers = new SortedSet<string>(ValidatedClassifiers);
            task_new.AdditionalTestedClassifiers = new SortedSet<string>(AdditionalTestedClassifiers);
            task_new.ManagedClassifiers = new SortedSet<string>(ManagedClassifiers);

            task_new.IsApoIdent_2_1 = IsApoIdent_2_1;

            return task_new;
        }


        /// <summary>
        /// Only the location counts as a change, plus Url and TcpPort for a custom module. Example:
        /// stashed Custom on port 8000 against current Custom on port 8001 gives true. Stashed and
        /// current both Local with different Urls gives false, because a local module ignores them.
        /// Without a stash it reports no change.
        /// </summary>
        protected override bool SettingsChanged()
        {
            if (Stashed == null)
            {
                return false;
            }

            if (Stashed.ModuleLocation != ModuleLocation)
            {
                return true;
            }

            switch (ModuleLocation)
            {
                case RemoteModuleLocationTypes.Local:
                    return false;
                case RemoteModuleLocationTypes.Custom:
                    {
                        if (Stashed.Url != Url || Stashed.TcpPort != TcpPort)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
            }

            // Reached for any location value other than Local and Custom.
            return false;
        }
        #endregion






        #region --------------------------------------------------- public method

        /// <summary>
        /// Local maps to "localhost" and Custom to the stored Url; any other location gives an
        /// empty string.
        /// </summary>
        public string RemoteAddress
        {
            get
            {
                string remote_address = string.Empty;
                switch (ModuleLocation)
                {
                    case RemoteModuleLocationTypes.Local:
                        {
                            remote_address = "localhost";
                            break;
                        }
                    case RemoteModuleLocationTypes.Custom:
                        {
                            remote_address = Url;
                            break;
                        }
                }

                return remote_address;
            }
        }

        public RemoteModuleLocationTypes ModuleLocation { get; set; }
        public string Url { get; set; }
        public int TcpPort { get; set; }
        public string ModuleVersion { get; set; }


        public DateTime ReleaseExpirationTime { get; set; }


        public CatalogLocale.LocaleType Locale { get; set; }
        public string ServerSuffix { get; set; }


        public bool UpdateValidationPdfs { get; set; }

        public bool UpdateSubstancePdfs { get; set; }

        public bool UpdateUpdateCertificate { get; set; }

        public bool UpdateAdditionalTestsPdfs { get; set; }
        public bool UpdateLicenseText { get; set; }


        public SortedSet<string> ValidatedClassifiers { get; set; }
        public SortedSet<string> AdditionalTestedClassifiers { get; set; }

        public SortedSet<string> ManagedClassifiers { get; set; }

        public bool? TestVersion { get; set; }


        public bool IsApoIdent_2_1 { get; set; }

        #endregion



        public DateTime InstallDate { get; set; }

        public abstract int RemotePort { get; }
    }
}
