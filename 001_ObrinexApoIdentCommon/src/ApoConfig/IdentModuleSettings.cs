/*
 * Holds the connection settings for the identification module: where the module runs, its server
 * version and suffix, and the connection fields handled by RemoteSettings. It reads and writes its
 * own three elements inside an AcquisitionSettings element and leaves everything else to the base
 * class.
 */
using System;
using System.Xml;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    /// <summary>
    /// Contains all settings for serial or ethernet connection to the server module
    /// </summary>
    public class IdentModuleSettings : RemoteSettings
    {
        #region constants

        public static readonly string ACQUISITION_SETTINGS_TAG = "AcquisitionSettings";
        private static readonly string IDENTIFICATION_MODE_TAG = "IdentificationMode";
        private static readonly string IDENT_SERVER_VERSION_TAG = "IdentServerVersion";
        private static readonly string IDENT_SERVER_SUFFIX_TAG = "IdentServerSuffix";

        #endregion

        #region constructors

        public IdentModuleSettings() : base()
        {
        }

        public IdentModuleSettings(XmlNode parent_node) : base(parent_node)
        {
        }

        #endregion

        #region overrides

        /// <summary>
        /// Read properties from xml node
        /// </summary>
        /// <param name="acquisition_settings_node"> xml node to read from </param>
        protected override void Read(XmlNode acquisition_settings_node)
        {
            // Each field has its own try, so a missing element or an unknown mode keeps the
            // current value. The mode name is matched case-insensitively.
            try
            {
                var mode_node = acquisition_settings_node.SelectNodes(IDENTIFICATION_MODE_TAG)[0];
                ModuleLocation = (RemoteModuleLocationTypes)Enum.Parse(typeof(RemoteModuleLocationTypes), mode_node.InnerText, true);
            }
            catch (Exception) 
            {
            }

            try
            {
                var version_node = acquisition_settings_node.SelectNodes(IDENT_SERVER_VERSION_TAG)[0];
                ModuleVersion = version_node.InnerText;
            }
            catch (Exception) 
            {
            }

            try
            {
                var suffix_node = acquisition_settings_node.SelectNodes(IDENT_SERVER_SUFFIX_TAG)[0];
                ServerSuffix = suffix_node.InnerText;
            }
            catch (Exception)
            {
            }

            // The base class reads its own fields from the same AcquisitionSettings node, after
            // the local ones.
            base.Read(acquisition_settings_node);
        }

        /// <summary>
        /// Write this instance to a xml document
        /// </summary>
        /// <param name="doc"> document where to write contents. </param>
        /// <param name="parent"> parent node where to add the contents node </param>
        public override void WriteToXml(XmlDocument doc, XmlNode parent)
        {
            XmlNode acquisition_settings = doc.CreateElement(ACQUISITION_SETTINGS_TAG);
            parent.AppendChild(acquisition_settings);
            // parent is redirected to the new element so that base.WriteToXml below nests its
            // fields inside AcquisitionSettings instead of beside it.
            parent = acquisition_settings;

            // mode
            XmlNode mode = doc.CreateElement(IDENTIFICATION_MODE_TAG);
            mode.InnerText = ModuleLocation.ToString();
            parent.AppendChild(mode);

            // version
            XmlNode version = doc.CreateElement(IDENT_SERVER_VERSION_TAG);
            version.InnerText = ModuleVersion;
            parent.AppendChild(version);

            // suffix
            XmlNode suffix = doc.CreateElement(IDENT_SERVER_SUFFIX_TAG);
            suffix.InnerText = ServerSuffix;
            parent.AppendChild(suffix);

            base.WriteToXml(doc, parent);
        }

        /// <summary>
        /// Supplies a new instance of this concrete type wherever RemoteSettings asks for one.
        /// </summary>
        protected override RemoteSettings GetInstance()
        {
            return new IdentModuleSettings();
        }

        #endregion

        #region public properties

        public override int RemotePort
        {
            get
            {
                // A Local module always uses the fixed port 8293 regardless of TcpPort. Any other
                // location uses the configured TcpPort.
                if (ModuleLocation == RemoteModuleLocationTypes.Local)
                {
                    return 8293;
                }
                else
                {
                    return TcpPort;
                }
            }
        }

        #endregion
    }
}
