/*
 * Stands for the protocol type without file exchange. Every import, export, delete, conversion and
 * extension member throws NotSupportedException; only the type, the application name and an empty
 * default working directory are available. DataExchange.ReadFromConfig falls back to this class
 * when the stored type cannot be read.
 */
using System;

namespace Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange
{
    public class DataExchangeApoIdent : DataExchange
    {
        #region ------------------------------------------------- internal method
        protected override DateTime? ConvertToExpiryDate(string date)
        {
            throw new NotSupportedException();
        }

        protected override void DeleteImportFile()
        {
            throw new NotSupportedException();
        }

        public override void ExportFile(string protocol_pdf_file)
        {
            throw new NotSupportedException();
        }

        public override void ImportFiles()
        {
            throw new NotSupportedException();
        }

        public override string GetReadingErrorMessage(Exception ex)
        {
            throw new NotSupportedException();
        }
        #endregion
        #region --------------------------------------------------- public method
        /// <summary>
        /// Returns an empty string instead of throwing, because the DataExchange constructor reads
        /// this property.
        /// </summary>
        public override string DefaultWorkingDir => string.Empty;
        public override string DefaultImportFileExtension => throw new NotSupportedException();
        public override string DefaultExportFileExtension => throw new NotSupportedException();
        public override ProtocolType ProtocolType => ProtocolType.ApoIdent;

        public override string ApplicationName => "Apo-Ident";
        #endregion
    }
}
