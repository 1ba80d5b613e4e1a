/*
 * Holds the settings for the remote quantifier module and maps them to and from XML. It adds the
 * quantification mode, the server version and the server suffix to the shared fields of
 * RemoteSettings. Read fills these three properties from child elements and then lets the base
 * read the rest. WriteToXml mirrors this by creating a QuantifierAcquisitionSettings element and
 * having the base write its fields inside it. GetInstance gives Clone the concrete type, and
 * RemotePort picks a fixed port for a local module.
 */
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using System;
using System.Xml;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    public class QuantifierModuleSettings : RemoteSettings
    {
        #region -------------------------------------------------------- Constants

        public static readonly string QUANTIFIER_ACQUISITION_SETTINGS_TAG = "QuantifierAcquisitionSettings";
        private static readonly string QUANTIIFICATION_MODE_TAG = "QuantificationMode";
        private static readonly string QUANTIFIER_SERVER_VERSION_TAG = "QuantifierServerVersion";
        private static readonly string QUANTIFIER_SERVER_SUFFIX_TAG = "QuantifierServerSuffix";

        #endregion
    


        #region ---------------------------------------------------- Constructor

        public QuantifierModuleSettings() : base()
        { }


        public QuantifierModuleSettings(XmlNode parent_node) : base(parent_node)
        { }

        #endregion




        #region --------------------------------------------------- public method

        /// <summary>
        /// The node passed in must be the QuantifierAcquisitionSettings element itself, because
        /// each tag is looked up as a direct child. A missing tag makes the [0] lookup return null
        /// and the InnerText access throw, so that value keeps the default from
        /// RemoteSettings.Init. The mode is parsed ignoring case, so "custom" and "Custom" both
        /// match.
        /// </summary>
        protected override void Read(XmlNode acquisition_settings_node)
        {
            try
            {
                XmlNode quantification_node = acquisition_settings_node.SelectNodes(QUANTIIFICATION_MODE_TAG)[0];
                ModuleLocation = (RemoteModuleLocationTypes)Enum.Parse(typeof(RemoteModuleLocationTypes), quantification_node.InnerText, true);
            }
            catch (Exception) { }

            try
            {
                XmlNode mode_node = acquisition_settings_node.SelectNodes(QUANTIFIER_SERVER_VERSION_TAG)[0];
                ModuleVersion = mode_node.InnerText;
            }
            catch (Exception) { }

            try
            {
                XmlNode preamplifier_node = acquisition_settings_node.SelectNodes(QUANTIFIER_SERVER_SUFFIX_TAG)[0];
                ServerSuffix = preamplifier_node.InnerText;
            }
            catch (Exception) { }

            base.Read(acquisition_settings_node);
        }


        public override void WriteToXml(XmlDocument doc, XmlNode parent)
        {
            XmlNode acquisition_settings_node = doc.CreateElement(QUANTIFIER_ACQUISITION_SETTINGS_TAG);
            parent.AppendChild(acquisition_settings_node);
            // Reassigning parent makes every following element, including the fields the base
            // writes, a child of the new wrapper instead of the caller's node.
            parent = acquisition_settings_node;

            XmlNode mode_node = doc.CreateElement(QUANTIIFICATION_MODE_TAG);
            mode_node.InnerText = ModuleLocation.ToString();
            parent.AppendChild(mode_node);

            XmlNode version_node = doc.CreateElement(QUANTIFIER_SERVER_VERSION_TAG);
            version_node.InnerText = ModuleVersion;
            parent.AppendChild(version_node);

            XmlNode suffix_node = doc.CreateElement(QUANTIFIER_SERVER_SUFFIX_TAG);
            suffix_node.InnerText = ServerSuffix;
            parent.AppendChild(suffix_node);

            base.WriteToXml(doc, parent);
        }


        protected override RemoteSettings GetInstance()
        {
            var task_new = new QuantifierModuleSettings();

            return task_new;
        }


        #endregion




        #region --------------------------------------------------- public method
        public override int RemotePort
        {
            get
            {
                // A local module always uses 8294, whatever the stored Tcp value is. Other
                // locations use TcpPort, which stays -1 when no Tcp element was read.
                if (ModuleLocation == RemoteModuleLocationTypes.Local)
                {
                    return 8294;
                }

                return TcpPort;
            }
        }

        #endregion
    }
}
