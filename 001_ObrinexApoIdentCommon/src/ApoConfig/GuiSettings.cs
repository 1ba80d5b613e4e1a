/*
 * Keeps the GUI state that persists between sessions: window size and maximized flag, suppressed
 * message prompts, compact mode, last user and producer, autocompletion lists, and the last
 * folders chosen for query export, copy and protocol certificates. Init sets defaults, and Read
 * overlays whatever valid child elements the GuiSettings node contains. WriteToXml writes every
 * property back as a child element of a new GuiSettings node. UpdateProducerCompletion rebuilds
 * the producer completion list from a built-in list and the user's stored entries.
 */
using System.Collections.Generic;
using System.Xml;
using Obrinex.Common.Pharmacy;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    /// <summary>
    /// Contains all gui settings
    /// </summary>
    public class GuiSettings : SettingsTemplate<GuiSettings>
    {
        #region constants

        public const string GUI_SETTINGS_TAG = "GuiSettings";
        private const string WINDOW_MAXIMIZED_TAG = "WindowMaximized";
        private const string WINDOW_HEIGHT_TAG = "WindowHeight";
        private const string WINDOW_WIDTH_TAG = "WindowWidth";
        private const string USER_COMPLETION_TAG = "UserCompletion";
        private const string PRODUCER_COMPLETION_TAG = "SupplerCompletion";
        private const string COMPLETION_TAG = "Completion";
        private const string LAST_USER_TAG = "LastUser";
        private const string LAST_PRODUCER_TAG = "LastSupplier";
        private const string LAST_QEXPORT_FOLDER_TAG = "LastQueryExportFolder";
        private const string LAST_QCOPY_FOLDER_TAG = "LastQueryCopyFolder";
        private const string LAST_QPROTOCOL_CERTIFICATE_FOLDER_TAG = "LastQueryProtocolCertificateFolder";

        private const string BACK_GROUND_COLOR_TAG = "BackgroundColor";
        private const string CENTER_COLOR_TAG = "CenterColor";
        private const string CENTER_FONT_COLOR_TAG = "CenterFontColor";
        private const string CENTER_ADVICE_FONT_COLOR_TAG = "CenterAdviceFontColor";
        private const string CENTER_MENU_FONT_COLOR_TAG = "CenterMenuFontColor";
        private const string OUTER_COLOR_TAG = "OuterColor";
        private const string OUTER_FONT_COLOR_TAG = "OuterFontColor";
        private const string COLOR_RED_TAG = "R";
        private const string COLOR_GREEN_TAG = "G";
        private const string COLOR_BLUE_TAG = "B";

        private const string DONT_SERVER_TAG = "DontShowServerMessageAgain";
        private const string DONT_QS_TAG = "DontShowQuickStepMessageAgain";
        private const string COMPACT_MODE_TAG = "CompactMode";

        #endregion

        #region constructors

        public GuiSettings()
        {
        }

        public GuiSettings(XmlNode gui_settings_node) : base(gui_settings_node)
        {
        }

        #endregion

        #region overrides

        /// <summary>
        /// Defaults are assigned before base.Init receives the node. A WindowWidth or WindowHeight
        /// of -1 means no stored size. Both completion lists are created here because Read only
        /// appends to them.
        /// </summary>
        protected override void Init(XmlNode parent_node = null)
        {
            DontShowQuickStepMessageAgain = false;
            DontShowServerMessageAgain = false;
            CompactMode = false;
            WindowWidth = -1;
            WindowHeight = -1;
            WindowMaximized = true;
            UserCompletion = new List<string>();
            LastUser = string.Empty;
            ProducerCompletion = new List<string>();
            LastProducer = string.Empty;
            LastQueryCopyFolder = string.Empty;
            LastQueryExportFolder = string.Empty;
            LastQueryProtocolCertificateFolder = string.Empty;
            base.Init(parent_node);
        }

        /// <summary>
        /// Read properties from xml node
        /// </summary>
        /// <param name="gui_settings_node"> xml node to read from </param>
        protected override void Read(XmlNode gui_settings_node)
        {
            // Every field is read in its own try with an empty catch. A missing element makes the
            // [0] lookup return null, and the resulting NullReferenceException, like a parse
            // failure, is swallowed. The field keeps its default and the remaining fields are
            // still read.
            try
            {
                var maximized_node = gui_settings_node.SelectNodes(WINDOW_MAXIMIZED_TAG)[0];
                WindowMaximized = bool.Parse(maximized_node.InnerText);
            }
            catch (System.Exception)
            {
            }

            try
            {
                var width_node = gui_settings_node.SelectNodes(WINDOW_WIDTH_TAG)[0];
                WindowWidth = int.Parse(width_node.InnerText);
            }
            catch (System.Exception)
            {
            }

            try
            {
                var height_node = gui_settings_node.SelectNodes(WINDOW_HEIGHT_TAG)[0];
                WindowHeight = int.Parse(height_node.InnerText);
            }
            catch (System.Exception)
            {
            }

            // Runs after both sizes are read, so a missing or unparsable width or height forces
            // maximized mode. For example, width 1024 with no height element leaves height at -1,
            // and the window is shown maximized even if the file said false.
            if (WindowHeight == -1 || WindowWidth == -1)
            {
                if (WindowMaximized == false)
                {
                    WindowMaximized = true;
                }
            }

            // dont show message again
            try
            {
                var dont_node = gui_settings_node.SelectNodes(DONT_SERVER_TAG)[0];
                DontShowServerMessageAgain = bool.Parse(dont_node.InnerText);
            }
            catch (System.Exception)
            {
            }

            try
            {
                var dont_node = gui_settings_node.SelectNodes(DONT_QS_TAG)[0];
                DontShowQuickStepMessageAgain = bool.Parse(dont_node.InnerText);
            }
            catch (System.Exception)
            {
            }

            try
            {
                var node = gui_settings_node.SelectNodes(COMPACT_MODE_TAG)[0];
                CompactMode = bool.Parse(node.InnerText);
            }
            catch (System.Exception)
            {
            }

            try
            {
                var user_node = gui_settings_node.SelectNodes(LAST_USER_TAG)[0];
                LastUser = user_node.InnerText;
            }
            catch (System.Exception)
            {
            }

            try
            {
                var producer_node = gui_settings_node.SelectNodes(LAST_PRODUCER_TAG)[0];
                LastProducer = producer_node.InnerText;
            }
            catch (System.Exception)
            {
            }

            try
            {
                // Completions are nested as Completion elements inside the UserCompletion element.
                // If the container is missing, the [0] lookup yields null and the catch leaves the
                // list unchanged.
                var completion_nodes = gui_settings_node.SelectNodes(USER_COMPLETION_TAG)[0].SelectNodes(COMPLETION_TAG);
                if (completion_nodes != null && completion_nodes.Count > 0)
                {
                    foreach (XmlNode completion_node in completion_nodes)
                    {
                        // Entries are appended, so they follow anything already in the list, in
                        // document order.
                        UserCompletion.Add(completion_node.InnerText);
                    }
                }
            }
            catch (System.Exception) 
            {
            }

            try
            {
                // Producer completions use the same nested layout under the
                // PRODUCER_COMPLETION_TAG element.
                var completion_nodes = gui_settings_node.SelectNodes(PRODUCER_COMPLETION_TAG)[0].SelectNodes(COMPLETION_TAG);
                if (completion_nodes != null && completion_nodes.Count > 0)
                {
                    foreach (XmlNode completion_node in completion_nodes)
                    {
                        ProducerCompletion.Add(completion_node.InnerText);
                    }
                }
            }
            catch (System.Exception) 
            {
            }

            try
            {
                var last_qexport_folder_node = gui_settings_node.SelectNodes(LAST_QEXPORT_FOLDER_TAG)[0];
                LastQueryExportFolder = last_qexport_folder_node.InnerText;
            }
            catch (System.Exception)
            {
            }

            try
            {
                var last_qcopy_folder_node = gui_settings_node.SelectNodes(LAST_QCOPY_FOLDER_TAG)[0];
                LastQueryCopyFolder = last_qcopy_folder_node.InnerText;
            }
            catch (System.Exception)
            {
            }
            
            try
            {
                var last_qprotocol_cert_folder_node = gui_settings_node.SelectNodes(LAST_QPROTOCOL_CERTIFICATE_FOLDER_TAG)[0];
                LastQueryProtocolCertificateFolder = last_qprotocol_cert_folder_node.InnerText;
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Write this instance to a xml document
        /// </summary>
        /// <param name="doc"> document where to write contents. </param>
        /// <param name="parent"> parent node where to add the contents node </param>
        public override void WriteToXml(XmlDocument doc, XmlNode parent)
        {
            // gui settings node
            XmlNode gui_settings_node = doc.CreateElement(GUI_SETTINGS_TAG);
            // The section element is appended to the parent first and filled afterwards. The child
            // order below is the element order in the written file.
            parent.AppendChild(gui_settings_node);

            XmlNode wm_node = doc.CreateElement(WINDOW_MAXIMIZED_TAG);
            wm_node.InnerText = WindowMaximized.ToString();
            gui_settings_node.AppendChild(wm_node);

            var wi_node = doc.CreateElement(WINDOW_WIDTH_TAG);
            wi_node.InnerText = WindowWidth.ToString();
            gui_settings_node.AppendChild(wi_node);

            XmlNode h_node = doc.CreateElement(WINDOW_HEIGHT_TAG);
            h_node.InnerText = WindowHeight.ToString();
            gui_settings_node.AppendChild(h_node);

            XmlNode dont_server_node = doc.CreateElement(DONT_SERVER_TAG);
            dont_server_node.InnerText = DontShowServerMessageAgain.ToString();
            gui_settings_node.AppendChild(dont_server_node);

            XmlNode dont_qs_node = doc.CreateElement(DONT_QS_TAG);
            dont_qs_node.InnerText = DontShowQuickStepMessageAgain.ToString();
            gui_settings_node.AppendChild(dont_qs_node);

            XmlNode compact_node = doc.CreateElement(COMPACT_MODE_TAG);
            compact_node.InnerText = CompactMode.ToString();
            gui_settings_node.AppendChild(compact_node);

            XmlNode last_user_node = doc.CreateElement(LAST_USER_TAG);
            last_user_node.InnerText = LastUser;
            gui_settings_node.AppendChild(last_user_node);

            XmlNode last_producer_node = doc.CreateElement(LAST_PRODUCER_TAG);
            last_producer_node.InnerText = LastProducer;
            gui_settings_node.AppendChild(last_producer_node);

            XmlNode u_completion_node = doc.CreateElement(USER_COMPLETION_TAG);
            gui_settings_node.AppendChild(u_completion_node);

            // Null or empty completions are skipped and never reach the file. The container
            // element is still written when the list is empty.
            foreach (var completion in UserCompletion)
            {
                if (string.IsNullOrEmpty(completion) == false)
                {
                    var completion_node = doc.CreateElement(COMPLETION_TAG);
                    completion_node.InnerText = completion;
                    u_completion_node.AppendChild(completion_node);
                }
            }

            XmlNode p_completion_node = doc.CreateElement(PRODUCER_COMPLETION_TAG);
            gui_settings_node.AppendChild(p_completion_node);

            foreach (var completion in ProducerCompletion)
            {
                if (string.IsNullOrEmpty(completion) == false)
                {
                    var completion_node = doc.CreateElement(COMPLETION_TAG);
                    completion_node.InnerText = completion;
                    p_completion_node.AppendChild(completion_node);
                }
            }

            var last_qexport_folder_node = doc.CreateElement(LAST_QEXPORT_FOLDER_TAG);
            last_qexport_folder_node.InnerText = LastQueryExportFolder;
            gui_settings_node.AppendChild(last_qexport_folder_node);

            var last_qcopy_folder_node = doc.CreateElement(LAST_QCOPY_FOLDER_TAG);
            last_qcopy_folder_node.InnerText = LastQueryCopyFolder;
            gui_settings_node.AppendChild(last_qcopy_folder_node);

            var last_qprotocol_cert_folder_node = doc.CreateElement(LAST_QPROTOCOL_CERTIFICATE_FOLDER_TAG);
            last_qprotocol_cert_folder_node.InnerText = LastQueryProtocolCertificateFolder;
            gui_settings_node.AppendChild(last_qprotocol_cert_folder_node);
        }

        /// <summary>
        /// Load and update the default completions in the specified language
        /// </summary>
        /// <param name="language"> gui language </param>
        public void UpdateProducerCompletion(string language)
        {
            // For any language other than "de" the built-in list is not used, and the result is
            // built from the stored entries alone.
            var completions = new List<string>();
            if (language == "de")
            {
                completions = Producer.GetAsList(false, false);
            }

            // add manually stored completions
            foreach (var store in ProducerCompletion)
            {
                bool found = false;
                // Entries are compared after trimming, lowercasing and removing hyphens and
                // spaces, so "Foo-Bar " and "foo bar" count as the same producer and only the
                // first is kept.
                var tmp_store = store.Trim().ToLower().Replace("-", string.Empty).Replace(" ", string.Empty);
                // The inner loop also sees stored entries added earlier in this loop, so
                // duplicates within ProducerCompletion itself collapse too. For a non-"de" call
                // with ["Acme", "ACME "], the result is ["Acme"].
                foreach (var comp in completions)
                {
                    var tmp_comp = comp.Trim().ToLower().Replace("-", string.Empty).Replace(" ", string.Empty);
                    if (tmp_store == tmp_comp)
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    completions.Add(store);
                }
            }

            // The old list is replaced rather than changed in place, so a reference taken to the
            // previous ProducerCompletion no longer reflects the settings.
            ProducerCompletion = completions;
        }

        public override GuiSettings Clone()
        {
            return null;
        }

        protected override bool SettingsChanged()
        {
            return false;
        }

        #endregion

        #region properties

        /// <summary>
        /// Filled by Read from nested Completion elements; empty entries are dropped when written.
        /// </summary>
        public List<string> UserCompletion { get; set; }

        public List<string> ProducerCompletion { get; set; }

        public string LastUser { get; set; }

        public string LastProducer { get; set; }

        public string LastQueryExportFolder { get; set; }
        
        public string LastQueryCopyFolder { get; set; }

        public string LastQueryProtocolCertificateFolder { get; set; }

        /// <summary>
        /// -1 means no stored height; Read then forces WindowMaximized to true.
        /// </summary>
        public int WindowHeight { get; set; }

        public int WindowWidth { get; set; }

        public bool WindowMaximized { get; set; }

        public bool DontShowServerMessageAgain { get; set; }

        public bool DontShowQuickStepMessageAgain { get; set; }

        public bool CompactMode { get; set; }

        #endregion
    }
}
