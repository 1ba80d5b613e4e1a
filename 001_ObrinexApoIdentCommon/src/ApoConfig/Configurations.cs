/*
 * Holds the application's persisted user settings as six sections (profiles, identification
 * module, quantification module, label printer, GUI and software upgrade) and maps them to and
 * from one XML file under an ApoIdentConfig root. Read loads each section from its own child
 * element. GetXmlDocument rebuilds the whole document from the current section objects, and Write
 * saves it and records a hash of it. HasPendingData compares that hash with the hash of a fresh
 * serialization, so any change in what a section writes marks the file dirty. StashAll and
 * UnstashAll forward to every section, and UnstashAll then raises change events for the sections
 * that report changes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Obrinex.ApoIdentCommon.ApoConfig.IO;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    /// <summary>
    /// Provides access to the users' settings
    /// </summary>
    public class Configurations : SecureFileWriter
    {
        #region constants

        private const string APO_IDENT_TAG = "ApoIdentConfig";

        #endregion

        #region events

        public event System.EventHandler ConnectionSettingsChanged;
        public event System.EventHandler ProfilesChanged;
        public event System.EventHandler GuiSettingsChanged;
        public event System.EventHandler LabelPrinterSettingsChanged;
        public event System.EventHandler ProfileSettingsChanged;

        #endregion

        #region constructors

        /// <summary>
        /// repeats and the literal 50 go straight to SecureFileWriter. The body serializes every
        /// section, so all six section properties must already be non-null here. The hash taken
        /// here is the baseline for HasPendingData, so a freshly loaded file starts with no pending
        /// data.
        /// </summary>
        public Configurations(string file_name, int repeats = 5) : base(file_name, repeats, 50)
        {
            OldHashCode = GetXmlDocument().InnerXml.GetHashCode();
        }

        #endregion

        #region reader and writer methods

        /// <summary>
        /// Read settings from xml file
        /// </summary>
        /// <param name="file_path"> path to settings file </param>
        protected override void Read(string file_path)
        {
            // load XML document
            var asn_doc = new XmlDocument();
            // Loading the file is outside any try block, so a missing file or malformed XML
            // propagates to the caller instead of falling back to defaults.
            using (var reader = new StreamReader(file_path, Encoding.UTF8))
            {
                asn_doc.Load(reader);
            }

            var root_node = asn_doc.DocumentElement;

            // profiles
            try
            {
                // Each section is parsed in its own try, so one broken or missing element only
                // resets that section to defaults while the others keep their stored values. A
                // missing element makes the [0] lookup yield null, and any exception that follows
                // lands in the catch. Only profile failures are logged.
                var profiles_node = root_node.SelectNodes("Profiles")[0];
                ProfileManager = new ProfileManager(profiles_node);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error while reading profiles: {0}", e);
                ProfileManager = new ProfileManager();
            }

            // identification module
            try
            {
                var acquisition_settings_node = root_node.SelectNodes(IdentModuleSettings.ACQUISITION_SETTINGS_TAG)[0];
                IdentModuleSettings = new IdentModuleSettings(acquisition_settings_node);
            }
            catch (Exception)
            {
                IdentModuleSettings = new IdentModuleSettings();
            }

            // quantification module
            try
            {
                var acquisition_settings_node = root_node.SelectNodes(QuantifierModuleSettings.QUANTIFIER_ACQUISITION_SETTINGS_TAG)[0];
                QuantifierModuleSettings = new QuantifierModuleSettings(acquisition_settings_node);
            }
            catch (Exception)
            {
                QuantifierModuleSettings = new QuantifierModuleSettings();
            }

            // printer
            try
            {
                var printer_settings_node = root_node.SelectNodes(LabelPrinterSettings.PRINTER_SETTINGS_TAG)[0];
                LabelPrinterSettings = new LabelPrinterSettings(printer_settings_node);
            }
            catch (Exception)
            {
                LabelPrinterSettings = new LabelPrinterSettings();
            }

            // gui
            try
            {
                var gui_settings_node = root_node.SelectNodes(GuiSettings.GUI_SETTINGS_TAG)[0];
                GuiSettings = new GuiSettings(gui_settings_node);
            }
            catch (Exception)
            {
                GuiSettings = new GuiSettings();
            }

            // software upgrade
            try
            {
                var copy_node = root_node.SelectNodes("SoftwareUpgradeSettings")[0];
                SoftwareUpgradeSettings = new SoftwareUpgradeSettings(copy_node);
            }
            catch (Exception)
            {
                SoftwareUpgradeSettings = new SoftwareUpgradeSettings();
            }
        }

        /// <summary>
        /// Write settings to xml file
        /// </summary>
        /// <param name="file_path"> path to settings file </param>
        protected override void Write(string file_path)
        {
            // Passing false overwrites the file instead of appending to it.
            using (StreamWriter writer = new StreamWriter(file_path, false, Encoding.UTF8))
            {
                GetXmlDocument().Save(writer);
            }

            // The hash comes from a second, fresh serialization taken after saving. With
            // ForceWriting cleared, HasPendingData stays false until a section's output changes or
            // a section asks for forced writing again.
            OldHashCode = GetXmlDocument().InnerXml.GetHashCode();
            ForceWriting = false;
        }

        /// <summary>
        /// Builds a new document on each call. The saved file and the change hash both come from
        /// this method, so anything a section writes here, and only that, counts toward
        /// HasPendingData.
        /// </summary>
        private XmlDocument GetXmlDocument()
        {
            var xml_doc = new XmlDocument();

            // standard root node
            xml_doc.LoadXml(string.Format("<{0}></{0}>", APO_IDENT_TAG));
            var root_node = xml_doc.DocumentElement;

            //  write settings
            ProfileManager.WriteToXml(xml_doc, root_node);
            IdentModuleSettings.WriteToXml(xml_doc, root_node);
            QuantifierModuleSettings.WriteToXml(xml_doc, root_node);
            LabelPrinterSettings.WriteToXml(xml_doc, root_node);
            GuiSettings.WriteToXml(xml_doc, root_node);
            SoftwareUpgradeSettings.WriteToXml(xml_doc, root_node);

            return xml_doc;
        }

        #endregion

        #region public methods

        public void StashAll()
        {
            ProfileManager.Stash();
            IdentModuleSettings.Stash();
            QuantifierModuleSettings.Stash();
            LabelPrinterSettings.Stash();
            GuiSettings.Stash();
            SoftwareUpgradeSettings.Stash();
        }

        public void UnstashAll()
        {
            ProfileManager.Unstash();
            IdentModuleSettings.Unstash();
            QuantifierModuleSettings.Unstash();
            LabelPrinterSettings.Unstash();
            GuiSettings.Unstash();
            SoftwareUpgradeSettings.Unstash();

            // Events are raised only after every section has been unstashed, so handlers see all
            // sections in their restored state.
            RaiseEvents();
        }

        /// <summary>
        /// SoftwareUpgradeSettings is not checked here, so changes to it raise no event.
        /// </summary>
        private void RaiseEvents()
        {
            // Raises one ProfileSettingsChanged for each changed profile, with that profile as the
            // sender.
            foreach (var profile in ProfileManager.AllProfiles.Values)
            {
                if (profile.HasChanges)
                {
                    ProfileSettingsChanged?.Invoke(profile, System.EventArgs.Empty);
                }
            }

            // ProfilesChanged fires at most once: when the manager itself reports changes or,
            // failing that, when the current profile does.
            if (ProfileManager.HasChanges)
            {
                ProfilesChanged?.Invoke(ProfileManager, System.EventArgs.Empty);
            }
            else if (ProfileManager.CurrentProfile != null && ProfileManager.CurrentProfile.HasChanges == true)
            {
                ProfilesChanged?.Invoke(ProfileManager, System.EventArgs.Empty);
            }

            if (LabelPrinterSettings.HasChanges)
            {
                LabelPrinterSettingsChanged?.Invoke(LabelPrinterSettings, System.EventArgs.Empty);
            }

            if (GuiSettings.HasChanges)
            {
                GuiSettingsChanged?.Invoke(GuiSettings, System.EventArgs.Empty);
            }

            // Identification and quantification changes share one ConnectionSettingsChanged with
            // this object as sender, so it fires once even if both changed.
            if (IdentModuleSettings.HasChanges || QuantifierModuleSettings.HasChanges)
            {
                ConnectionSettingsChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Replaces every section with a default instance but leaves OldHashCode alone, so
        /// HasPendingData becomes true whenever the defaults serialize differently from the last
        /// baseline.
        /// </summary>
        public override void Clear()
        {
            ProfileManager = new ProfileManager();
            IdentModuleSettings = new IdentModuleSettings();
            QuantifierModuleSettings = new QuantifierModuleSettings();
            LabelPrinterSettings = new LabelPrinterSettings();
            GuiSettings = new GuiSettings();
            SoftwareUpgradeSettings = new SoftwareUpgradeSettings();
        }

        #endregion

        #region private properties

        /// <summary>
        /// Reading returns true if any section asks for forced writing. Setting pushes the same
        /// value to all six sections, which is how Write clears every request at once.
        /// </summary>
        public bool ForceWriting
        {
            get
            {
                if (ProfileManager.ForceWriting)
                {
                    return true;
                }
                if (IdentModuleSettings.ForceWriting)
                {
                    return true;
                }
                if (QuantifierModuleSettings.ForceWriting)
                {
                    return true;
                }
                if (LabelPrinterSettings.ForceWriting)
                {
                    return true;
                }
                if (GuiSettings.ForceWriting)
                {
                    return true;
                }
                if (SoftwareUpgradeSettings.ForceWriting)
                {
                    return true;
                }
                return false;
            }
            set
            {
                ProfileManager.ForceWriting = value;
                IdentModuleSettings.ForceWriting = value;
                QuantifierModuleSettings.ForceWriting = value;
                LabelPrinterSettings.ForceWriting = value;
                GuiSettings.ForceWriting = value;
                SoftwareUpgradeSettings.ForceWriting = value;
            }
        }

        public override bool HasPendingData
        {
            // Equal hashes count as no change. String hash codes are compared only within the
            // running process, which matters because .NET Core randomizes them per process.
            get { return ForceWriting || OldHashCode != GetXmlDocument().InnerXml.GetHashCode(); }
        }

        private int OldHashCode { get; set; }

        #endregion

        #region properties 

        /// <summary>
        /// Gets or sets the users' profiles.
        /// </summary>
        public ProfileManager ProfileManager { get; private set; }

        public IdentModuleSettings IdentModuleSettings { get; private set; }

        public QuantifierModuleSettings QuantifierModuleSettings { get; private set; }

        public LabelPrinterSettings LabelPrinterSettings { get; private set; }

        public GuiSettings GuiSettings { get; private set; }

        public SoftwareUpgradeSettings SoftwareUpgradeSettings { get; set; }

        #endregion
    }
}
