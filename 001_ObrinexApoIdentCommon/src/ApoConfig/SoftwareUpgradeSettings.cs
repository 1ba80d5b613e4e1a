/*
 * Stores whether software upgrades are searched for automatically and after how many days, and
 * writes these values to and reads them from an XML element. Init sets the defaults before the
 * base calls Read, so a missing element keeps them. Clone and SettingsChanged work with the stash
 * methods of SettingsTemplate to detect edits to the two stored values.
 */
using System;
using System.Xml;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    public class SoftwareUpgradeSettings : SettingsTemplate<SoftwareUpgradeSettings>
    {
        #region -------------------------------------------------------- Constants
        public const int DEFAULT_PORT = 49152;

        public const string SOFTWARE_UPGRADE_SETTINGS_TAG = "SoftwareUpgradeSettings";
        private const string SEARCH_AUTOMATICALLY_TAG = "SearchAutomatically";
        private const string SEARCH_IM_TAG = "SearchIM";
        private const string SEARCH_QM_TAG = "SearchQM";
        private const string DELAY_TAG = "Delay";

        #endregion




        #region ----------------------------------------------------- Constructor

        public SoftwareUpgradeSettings() : base()
        { }


        public SoftwareUpgradeSettings(XmlNode software_settings_node) : base(software_settings_node)
        { }
        #endregion


        #region ------------------------------------------------- internal method

        protected override void Init(XmlNode parent_node = null)
        {
            SearchAutomatically = true;
            DelayInDays = 14;

            base.Init(parent_node);
        }



        /// <summary>
        /// Expects as its node the SoftwareUpgradeSettings element that WriteToXml creates. A
        /// missing or invalid child element keeps the default from Init.
        /// </summary>
        protected override void Read(XmlNode parent_node)
        {
            try
            {
                XmlNode search_node = parent_node.SelectNodes(SEARCH_AUTOMATICALLY_TAG)[0];
                SearchAutomatically = bool.Parse(search_node.InnerText);
            }
            catch (Exception) { }

            try
            {
                XmlNode search_node = parent_node.SelectNodes(DELAY_TAG)[0];
                DelayInDays = int.Parse(search_node.InnerText);
                // The delay has a floor of 14 days: a stored 7 becomes 14, while 30 stays 30. Text
                // that is not a number leaves the default of 14.
                if (DelayInDays < 14)
                {
                    DelayInDays = 14;
                }
            }
            catch (Exception) { }
        }


        public override void WriteToXml(XmlDocument doc, XmlNode parent)
        {
            XmlNode main_node = doc.CreateElement(SOFTWARE_UPGRADE_SETTINGS_TAG);
            parent.AppendChild(main_node);

            XmlNode software_automatically = doc.CreateElement(SEARCH_AUTOMATICALLY_TAG);
            software_automatically.InnerText = SearchAutomatically.ToString();
            main_node.AppendChild(software_automatically);


            XmlNode software_delay = doc.CreateElement(DELAY_TAG);
            software_delay.InnerText = DelayInDays.ToString();
            main_node.AppendChild(software_delay);
        }


        public override SoftwareUpgradeSettings Clone()
        {
            // The object initializer assigns after the constructor has run Init, so the copied
            // values replace the defaults.
            return new SoftwareUpgradeSettings
            {
                SearchAutomatically = SearchAutomatically,
                DelayInDays = DelayInDays
            };
        }


        protected override bool SettingsChanged()
        {
            if (Stashed == null)
            {
                return false;
            }

            if (Stashed.SearchAutomatically != SearchAutomatically)
            {
                return true;
            }
            if (Stashed.DelayInDays != DelayInDays)
            {
                return true;
            }

            return false;
        }

        #endregion


        #region --------------------------------------------------- public method
        public bool SearchAutomatically { get; set; }
        public int DelayInDays { get; set; }
        /// <summary>
        /// CanUpgrade is not written, read, cloned or compared here, so it lives only in memory.
        /// </summary>
        public bool CanUpgrade { get; set; }
    }
    #endregion
}
