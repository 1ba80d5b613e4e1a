/*
 * Base for exchanging report data with another application, kept as a dictionary from a data set
 * key to its ExchangeDataSet. Subclasses decide where files live, which file extensions are used
 * and how files are imported and exported. This class writes the protocol type and the working
 * directory to XML, reads them back through ReadFromConfig, and creates or clones the subclass
 * that matches a ProtocolType. CurrentDataSetKey names the entry that a subclass's export and
 * delete act on.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange
{
    public abstract class DataExchange : Dictionary<string, ExchangeDataSet>
    {
        /// <summary>
        /// DefaultWorkingDir is abstract and is read here during construction, so an override must
        /// not rely on state that a subclass constructor sets; the overrides return fixed values.
        /// </summary>
        protected DataExchange()
        {
            WorkingDirPath = DefaultWorkingDir;
        }


        public string WorkingDirPath { get; set; } = string.Empty;
        #region --------------------------------------------------- public method
        public abstract string DefaultWorkingDir { get; }
        public abstract string DefaultImportFileExtension { get; }
        public abstract string DefaultExportFileExtension { get; }

        public abstract ProtocolType ProtocolType { get; }

        public abstract string ApplicationName { get; }

        public string CurrentDataSetKey { get; set; } = string.Empty;
        protected abstract DateTime? ConvertToExpiryDate(string date);
        public abstract void ImportFiles();
        public abstract void ExportFile(string protocol_pdf_file);
        protected abstract void DeleteImportFile();
        public abstract string GetReadingErrorMessage(Exception ex);

        #endregion
        public const string MANAGEMENT_TAG = "ReportManagement";
        private const string TYPE_ATTRINUTE = "ManagementBy";
        private const string WORKING_DIR_TAG = "WorkingDirectory";
        private const string AUTO_CONFIG_TAG = "AutoConfig";

        #region ------------------------------------------------- internal method
        /// <summary>
        /// Only the protocol type, as the ManagementBy attribute, and the working directory are
        /// stored; the data sets in the dictionary are not written.
        /// </summary>
        public void WriteToXml(XmlDocument doc, XmlNode parent)
        {
            XmlNode exchange_node = doc.CreateElement(MANAGEMENT_TAG);
            parent.AppendChild(exchange_node);

            XmlAttribute ts_version_attribute = doc.CreateAttribute(TYPE_ATTRINUTE);
            ts_version_attribute.Value = ProtocolType.ToString();
            exchange_node.Attributes.Append(ts_version_attribute);

            XmlNode node = doc.CreateElement(WORKING_DIR_TAG);
            node.InnerText = WorkingDirPath;
            exchange_node.AppendChild(node);
        }


        /// <summary>
        /// The clone's type comes from the argument, not from this instance, so the settings can be
        /// carried over to another protocol. Each data set is copied through its own Clone, so the
        /// two dictionaries do not share entries.
        /// </summary>
        public DataExchange Clone(ProtocolType type)
        {
            DataExchange clone = null;
            switch (type)
            {
                case ProtocolType.ApoIdent:
                    clone = new DataExchangeApoIdent();
                    break;
                case ProtocolType.Lennartz:
                    clone = new DataExchangeLennartz();
                    break;
            }

            clone.WorkingDirPath = WorkingDirPath;
            clone.CurrentDataSetKey = CurrentDataSetKey;

            foreach (var key in Keys)
            {
                clone.Add(key, this[key].Clone());
            }

            return clone;
        }
        #endregion


        #region --------------------------------------------------- public method
        public static DataExchange Create(ProtocolType type)
        {
            DataExchange exchange = null;
            switch (type)
            {
                case ProtocolType.ApoIdent:
                    exchange = new DataExchangeApoIdent();
                    break;
                case ProtocolType.Lennartz:
                    exchange = new DataExchangeLennartz();
                    break;
            }

            return exchange;
        }
        /// <summary>
        /// The ManagementBy attribute picks the subclass. A missing attribute or an unknown name
        /// throws; the method then falls back to DataExchangeApoIdent and skips the directory,
        /// which keeps its default. Otherwise the WorkingDirectory text is trimmed, and empty text
        /// or a missing element leaves DefaultWorkingDir. Example: "Lennartz" with a blank
        /// directory gives that subclass with its default directory.
        /// </summary>
        public static DataExchange ReadFromConfig(XmlNode management_node)
        {
            DataExchange exchange = null;
            bool exchange_ok = true;
            try
            {
                var type_name = management_node.Attributes[TYPE_ATTRINUTE].Value;
                exchange = Enum.Parse<ProtocolType>(type_name) switch
                {
                    ProtocolType.ApoIdent => new DataExchangeApoIdent(),
                    ProtocolType.Lennartz => new DataExchangeLennartz(),
                    _ => exchange
                };
            }
            catch (Exception)
            {
                exchange = new DataExchangeApoIdent();
                exchange_ok = false;
            }

            if (exchange_ok)
            {
                try
                {
                    exchange.WorkingDirPath = management_node.SelectNodes(WORKING_DIR_TAG)[0].InnerText.Trim();
                    if (string.IsNullOrEmpty(exchange.WorkingDirPath))
                    {
                        exchange.WorkingDirPath = exchange.DefaultWorkingDir;
                    }
                }
                catch (Exception) { }

                try
                {
                    exchange.WorkingDirPath = management_node.SelectNodes(WORKING_DIR_TAG)[0].InnerText.Trim();
                    if (string.IsNullOrEmpty(exchange.WorkingDirPath))
                    {
                        exchange.WorkingDirPath = exchange.DefaultWorkingDir;
                    }
                }
                catch (Exception) { }
            }

            return exchange;
        }
        #endregion
    }
}
