/*
 * Holds every profile under its name plus the selected current profile, and moves them to and from
 * a Profiles XML element, with each profile writing its own child element. Read decides three
 * things: the current profile, the demo flag (from an attribute or from the profile count), and
 * whether legacy archive paths need the Apo-Ident subfolder appended. Stash and Unstash pass
 * through to every profile before the base class, and Unstash picks the current profile again in
 * priority order. The country checks use the current profile's report country, or the UI locale
 * when there is no current profile.
 */
using System;
using System.Collections.Generic;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.Common.I18n;
using Obrinex.Unix;
using System.Xml;
using System.IO;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    // ####################################################################################
    // # CLASS
    // ####################################################################################
    public class ProfileManager : SettingsTemplate<ProfileManager>
    {
        public const string PROFILES_TAG = "Profiles";

        private const string CURRENT_PROFILE_ATTRIBUTE = "CurrentProfile";
        private const string IS_DEMO_VERSION_ATTRIBUTE = "IsDemoVersion";
        private const string IS_NEW_ARCHIVE_FORMAT_ATTRIBUTE = "IsNewArchiveFormat";

        // ----------------------------------------------------------------------------------
        // PUBLIC
        // ----------------------------------------------------------------------------------

        public static readonly string DEMO_VERSION_NOTE = Catalog.GetString(
            "<b>Address data is invalid</b>\n" +
            "The current profile can be used only for demo purposes. " +
            "NIR reports created with this profile are invalid. " +
            "In order to create a new profile, please click the <b>+</b>\u00A0symbol in the preferences dialog.\n\n" +
            "Please find further information about creating profiles and getting license keys under: " +
            "<i>Help</i> > <i>Operating Manual</i> > <i>Service Center Online Help</i>.\n\n");

        public static readonly string APO_IDENT_NAME = Catalog.GetString("Apo-Ident");

        // ----------------------------------------------------------------------------------
        // PUBLIC - PROPERTIES
        // ----------------------------------------------------------------------------------

        public string NewProfileName { get; set; } = string.Empty;

        public Dictionary<string, ProfileSettings> AllProfiles { get; set; }

        public ProfileSettings CurrentProfile { get; set; }

        /// <summary>
        /// With a current profile, only its ReportCountry counts. Without one, the UI locale
        /// decides: a German locale accepts Austria, Germany and Switzerland, US English accepts
        /// Usa, Brazilian Portuguese accepts Brazil, and any other locale accepts nothing.
        /// </summary>
        public bool IsSupportedCountry(ReportCountryType country)
        {
            if (CurrentProfile != null)
                return CurrentProfile.ReportCountry == country;

            switch (CatalogLocale.GetLocaleType())
            {
                case CatalogLocale.LocaleType.DE_DE:
                    return ReportCountryType.Austria == country ||
                           ReportCountryType.Germany == country ||
                           ReportCountryType.Switzerland == country;

                case CatalogLocale.LocaleType.EnglishUS:
                    return ReportCountryType.Usa == country;

                case CatalogLocale.LocaleType.PT_BR:
                    return ReportCountryType.Brazil == country;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Picks one of two fixed names, depending on whether Brazil counts as supported.
        /// </summary>
        public string CompanyNameForInquiries
        {
            get
            {
                if (IsSupportedCountry(ReportCountryType.Brazil))
                    return "Drarano Solutions";
                else
                    return "Obrinex GmbH";
            }
        }

        public bool IsDemoVersion { get; set; }

        private bool IsNewArchiveFormat { get; set; }

        /// <summary>
        /// True if any of the three German-speaking report countries is supported, so with no
        /// profile it follows the German locale.
        /// </summary>
        public bool IsGermanProtocolRegion
        {
            get
            {
                return IsSupportedCountry(ReportCountryType.Germany) ||
                       IsSupportedCountry(ReportCountryType.Austria) ||
                       IsSupportedCountry(ReportCountryType.Switzerland);
            }
        }

        // ----------------------------------------------------------------------------------
        // PUBLIC - METHODS
        // ----------------------------------------------------------------------------------

        public ProfileManager()
            : base()
        {
        }

        public ProfileManager(XmlNode profiles_node)
            : base(profiles_node)
        {
        }

        /// <summary>
        /// Sets the defaults (demo mode on, new archive format) before base.Init gets the node, so
        /// they apply whenever no XML overrides them.
        /// </summary>
        override protected void Init(XmlNode parent_node = null)
        {
            AllProfiles      = new Dictionary<string, ProfileSettings>();
            IsDemoVersion    = true;
            IsNewArchiveFormat = true;

            base.Init(parent_node);
        }

        override protected void Read(XmlNode parent_node)
        {
            // A missing IsNewArchiveFormat attribute marks a legacy file whose archive paths still
            // lack the Apo-Ident subfolder.
            if (parent_node.Attributes[IS_NEW_ARCHIVE_FORMAT_ATTRIBUTE] == null)
                IsNewArchiveFormat = false;

            XmlNodeList list = parent_node.SelectNodes(ProfileSettings.PROFILE_TAG);

            // all possible profiles
            if (list != null && list.Count > 0)
            {
                foreach (XmlNode node in list)
                {
                    ProfileSettings profile = new ProfileSettings(node);

                    // Legacy paths get the subfolder appended, for example "/data" becomes
                    // "/data/Apo-Ident". The flag is then set to true, so WriteToXml records the
                    // new format and the suffix is not added a second time.
                    if (!IsNewArchiveFormat)
                        profile.ArchiveDirPath = Path.Combine(profile.ArchiveDirPath, APO_IDENT_NAME);
                    // Dictionary.Add throws on a duplicate profile name, and nothing here catches
                    // that.
                    AllProfiles.Add(profile.Name, profile);
                }
                IsNewArchiveFormat = true;

                // the current profile
                try
                {
                    // A missing attribute (null dereference) or an unknown name
                    // (KeyNotFoundException) both land in the catch below.
                    string current_profile_name = parent_node.Attributes[CURRENT_PROFILE_ATTRIBUTE].Value;
                    CurrentProfile = AllProfiles[current_profile_name];
                }
                catch (Exception)
                {
                    // no current profile defined - fetch first from the list
                    foreach (ProfileSettings profile in AllProfiles.Values)
                    {
                        // The first profile in dictionary enumeration order becomes current; the
                        // break stops after one.
                        CurrentProfile = profile;
                        break;
                    }
                }
            }

            // check if "Apo-Ident" is in demo version or not (no configuration leads to demo version too)
            if (parent_node.Attributes[IS_DEMO_VERSION_ATTRIBUTE] != null)
                IsDemoVersion = Boolean.Parse(parent_node.Attributes[IS_DEMO_VERSION_ATTRIBUTE].Value);
            else
            {
                // Without the attribute, zero profiles means demo, two or more means not demo, and
                // exactly one keeps the value set in Init (true). For example, three profiles and
                // no attribute give IsDemoVersion = false.
                if (AllProfiles.Count == 0)
                    IsDemoVersion = true;

                // not demo if there are more than one profile defined
                if (AllProfiles.Count > 1)
                    IsDemoVersion = false;
            }
        }

        /// <summary>
        /// Writes the three attributes and then one child element per profile. IsNewArchiveFormat
        /// is always written as true after a Read, which keeps the legacy path conversion to a
        /// single pass.
        /// </summary>
        public override void WriteToXml(XmlDocument doc, XmlNode parent)
        {
            XmlNode node = doc.CreateElement(PROFILES_TAG);
            parent.AppendChild(node);

            // current profile
            XmlAttribute current_profile = doc.CreateAttribute(CURRENT_PROFILE_ATTRIBUTE);
            // With no current profile the name is null.
            current_profile.Value = CurrentProfile?.Name;
            node.Attributes.Append(current_profile);
            XmlAttribute is_demo_version = doc.CreateAttribute(IS_DEMO_VERSION_ATTRIBUTE);
            is_demo_version.Value = IsDemoVersion.ToString();
            node.Attributes.Append(is_demo_version);
            XmlAttribute is_new_archive_format = doc.CreateAttribute(IS_NEW_ARCHIVE_FORMAT_ATTRIBUTE);
            is_new_archive_format.Value = IsNewArchiveFormat.ToString();
            node.Attributes.Append(is_new_archive_format);

            // all possible parameters defined in the loaded xml file
            foreach (ProfileSettings i in AllProfiles.Values)
            {
                i.WriteToXml(doc, node);
            }
        }

        /// <summary>
        /// The new manager gets the same ProfileSettings instances under the same keys, not copies,
        /// and the same current profile reference. IsDemoVersion and NewProfileName are left at
        /// their defaults.
        /// </summary>
        public override ProfileManager Clone()
        {
            ProfileManager clone = new ProfileManager();

            foreach (string key in AllProfiles.Keys)
                clone.AllProfiles.Add(key, AllProfiles[key]);

            clone.CurrentProfile = CurrentProfile;

            return clone;
        }

        /// <summary>
        /// Counts as changed if the current profile differs by reference from the stashed one, or
        /// if the set or order of profile names differs. Edits inside a profile are not detected
        /// here.
        /// </summary>
        protected override bool SettingsChanged()
        {
            if (Stashed == null)
                return false;

            if (Stashed.CurrentProfile == null && CurrentProfile != null)
                return true;

            if (Stashed.CurrentProfile != null && CurrentProfile == null)
                return true;

            if (!object.ReferenceEquals(Stashed.CurrentProfile, CurrentProfile))
                return true;

            if (Stashed.GetStringValueOfAllProfiles() != GetStringValueOfAllProfiles())
                return true;

            return false;
        }

        /// <summary>
        /// Only the names are joined, for example keys "A" and "B" give "A&lt;&lt;&gt;&gt;B", so
        /// renaming, adding or removing a profile changes the string.
        /// </summary>
        private string GetStringValueOfAllProfiles()
        {
            string result = "";

            result = string.Join("<<>>", AllProfiles.Keys);

            return result;
        }

        /// <summary>
        /// Every profile is stashed before the manager itself, so each one can later report its own
        /// changes.
        /// </summary>
        public override void Stash()
        {
            foreach (ProfileSettings profile in AllProfiles.Values)
                profile.Stash();
            base.Stash();
        }

        /// <summary>
        /// Clearing CurrentProfile first lets the steps below choose it afresh, in this priority: a
        /// pending NewProfileName, then the stashed profile's name, then the first profile.
        /// </summary>
        public override void Unstash()
        {
            // when done in this order, change by changing NewProfileName has priority above CurrentProfile
            CurrentProfile = null;
            
            // A matching name is consumed, so NewProfileName is empty again afterwards.
            if (!string.IsNullOrEmpty(NewProfileName))
            {
                foreach (ProfileSettings profile in AllProfiles.Values)
                {
                    if (NewProfileName == profile.Name)
                    {
                        CurrentProfile = profile;
                        NewProfileName = string.Empty;
                        break;
                    }
                }
            }
            // Still non-empty here means no profile has that name, and the exception stops Unstash
            // before any profile is unstashed.
            if (!string.IsNullOrEmpty(NewProfileName))
                throw new Exception(string.Format(Catalog.GetString("Cannot set to profile name '{0}'. Name does not exist."), NewProfileName));

            // The match is by name, not reference, so a replacement profile object with the same
            // name is still found.
            if (CurrentProfile == null && Stashed.CurrentProfile != null)
            {
                foreach (ProfileSettings profile in AllProfiles.Values)
                {
                    // first, try to find a match with stashed profile name
                    if (Stashed.CurrentProfile.Name == profile.Name)
                    {
                        CurrentProfile = profile;
                        break;
                    }
                }
            }

            // Falls back to the first profile; with an empty dictionary CurrentProfile stays null.
            if (CurrentProfile == null)
            {
                foreach (ProfileSettings profile in AllProfiles.Values)
                {
                    CurrentProfile = profile;
                    break;
                }
            }

            foreach (ProfileSettings profile in AllProfiles.Values)
                profile.Unstash();
            base.Unstash();
        }

        /// <summary>
        /// Returns the zero-based position of the profile whose name matches, in AllProfiles.Values
        /// enumeration order, or -1 for null or when no name matches.
        /// </summary>
        public int CurrentIndex(ProfileSettings profile)
        {
            if (profile == null)
                return -1;

            int i = 0;
            foreach (ProfileSettings p in AllProfiles.Values)
            {
                if (profile.Name == p?.Name)
                    return i;
                i++;
            }

            return -1;
        }
    }
}
