/*
 * Exchanges report data through text files in a shared working directory. ImportFiles loads every
 * file ending in the import extension as one ExchangeDataSet, keyed by its file name. The caller
 * then sets CurrentDataSetKey to one of those keys. ExportFile writes that entry, with the PDF
 * path added, to a file ending in the export extension and deletes the matching import file.
 * Import and export share the column positions in ReportExchangeDataColumns.
 */
using Obrinex.Spectroscopy.IO;
using Obrinex.Unix;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange
{
    public class DataExchangeLennartz : DataExchange
    {
        /// <summary>
        /// Column positions within the data row. The Pzn column is stored in CasNumber and written
        /// back from it, and WeightCorrFactor is optional.
        /// </summary>
        private enum ReportExchangeDataColumns
        {
            Key = 0,
            PrimarySubstanceName = 1,
            ObrinexSubstanceId = 2,
            Producer = 3,
            BatchNumber = 4,
            TypeOfDate = 5,
            ExpiryDate = 6,
            Pzn = 7,
            User = 8,
            ObrinexProtocolPdf = 9,
            WeightCorrFactor = 10
        }

        public DataExchangeLennartz() : base()
        { }

        #region ------------------------------------------------- internal method
        /// <summary>
        /// Expects day, month and year separated by dots, the same form ExportFile writes with
        /// dd.MM.yyyy. Fewer than three parts, a part that is not a number, or an impossible day
        /// such as 31 in month 2 throws, and the method returns null.
        /// </summary>
        protected override DateTime? ConvertToExpiryDate(string date)
        {
            try
            {
                string[] entries = date.Split('.');
                int day = int.Parse(entries[0]);
                int month = int.Parse(entries[1]);

                return new DateTime(int.Parse(entries[2]), month, day);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Deletes the import file named by CurrentDataSetKey; a missing file or a failed delete is
        /// ignored.
        /// </summary>
        protected override void DeleteImportFile()
        {
            try
            {
                File.Delete(Path.Combine(WorkingDirPath, CurrentDataSetKey));
            }
            catch
            { }
        }


        public override void ExportFile(string protocol_pdf_file)
        {
            // Swaps the extension in the key, so an import file named 1234-Out.txt produces
            // 1234-In.txt in the same working directory. CurrentDataSetKey must be a key that
            // ImportFiles filled, or the lookups below throw KeyNotFoundException.
            string export_filename = CurrentDataSetKey.Replace(DefaultImportFileExtension, DefaultExportFileExtension);
            export_filename = System.IO.Path.Combine(WorkingDirPath, export_filename);

            Dictionary<int, List<string>> export_files = new Dictionary<int, List<string>>();
            export_files.Add(1, new List<string>());

            this[CurrentDataSetKey].ObrinexProtocolPdf = protocol_pdf_file;

            export_files[1].Add(this[CurrentDataSetKey].ThirdPartyKey);
            export_files[1].Add(this[CurrentDataSetKey].PrimarySubstanceName);
            export_files[1].Add(this[CurrentDataSetKey].ObrinexSubstanceId);
            export_files[1].Add(this[CurrentDataSetKey].Producer);
            export_files[1].Add(this[CurrentDataSetKey].BatchNumber);
            export_files[1].Add(this[CurrentDataSetKey].TypeOfDate);
            export_files[1].Add(this[CurrentDataSetKey].ExpirationDate?.ToString("dd.MM.yyyy") ?? string.Empty);
            export_files[1].Add(this[CurrentDataSetKey].CasNumber);
            export_files[1].Add(this[CurrentDataSetKey].User);
            export_files[1].Add(this[CurrentDataSetKey].ObrinexProtocolPdf);
            // The weight factor goes into column 10 only when the import row had one, mirroring
            // the optional column that ImportFiles reads.
            if (this[CurrentDataSetKey].HasWeightCorrFactor)
            {
                export_files[1].Add(this[CurrentDataSetKey].WeightCorrFactor);
            }

            PlainCSV.Write(export_files, export_filename, false, true, false);

            // The import file is removed only after the export is written. If PlainCSV.Write
            // throws, the file stays and the next ImportFiles loads it again.
            DeleteImportFile();
        }


        public override void ImportFiles()
        {
            // Clears earlier entries so the dictionary holds only files present in the directory
            // now.
            Clear();

            var filter = "*" + DefaultImportFileExtension;
            var import_filenames = Directory.GetFiles(WorkingDirPath, filter);
            foreach (var import_filename in import_filenames)
            {
                try
                {
                    // Only row 1 of each file is used, the same row ExportFile writes. A file with
                    // a short row or no row 1 throws; it is reported to the console and skipped,
                    // and the other files still load.
                    Dictionary<int, List<string>> import_data = PlainCSV.Read(import_filename);

                    var exchange_data = new ExchangeDataSet
                    {
                        ThirdPartyKey = import_data[1][(int)ReportExchangeDataColumns.Key],
                        PrimarySubstanceName = import_data[1][(int)ReportExchangeDataColumns.PrimarySubstanceName],
                        ObrinexSubstanceId = import_data[1][(int)ReportExchangeDataColumns.ObrinexSubstanceId],
                        Producer = import_data[1][(int)ReportExchangeDataColumns.Producer],
                        BatchNumber = import_data[1][(int)ReportExchangeDataColumns.BatchNumber],
                        TypeOfDate = import_data[1][(int)ReportExchangeDataColumns.TypeOfDate],
                        ExpirationDate = ConvertToExpiryDate(import_data[1][(int)ReportExchangeDataColumns.ExpiryDate]),
                        CasNumber = import_data[1][(int)ReportExchangeDataColumns.Pzn],
                        User = import_data[1][(int)ReportExchangeDataColumns.User],
                        ObrinexProtocolPdf = string.Empty,
                        Application = ApplicationName
                    };

                    // More than 10 columns means index 10 exists, so the optional weight factor is
                    // present.
                    if (import_data[1].Count > 10)
                    {
                        exchange_data.WeightCorrFactor = import_data[1][(int)ReportExchangeDataColumns.WeightCorrFactor];
                        exchange_data.HasWeightCorrFactor = true;
                    }
                    // The key is the file name without its directory, which lets DeleteImportFile
                    // and ExportFile rebuild the paths from WorkingDirPath.
                    Add(System.IO.Path.GetFileName(import_filename), exchange_data);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Cannot import Lennartz-file {0}: {1}", import_filename, ex);
                }
            }
        }


        public override string GetReadingErrorMessage(Exception ex)
        {
            // The text goes through Catalog.GetString before formatting, so a translation must
            // keep the {0} placeholder that receives ex.Message.
            return string.Format(Catalog.GetString(
                    "Error while reading exchange data: {0}\n\n" +
                    "Possible reasons  are:\n" +
                    "- The version of the 'Dr. Lennartz Laboratory' must be at least 5.8.\n" +
                    "- The exchange directory does not exist or you do not have the necessary access rights.\n" +
                    "- You entered an invalid character at the 'Dr. Lennartz Laboratory'."),
                    ex.Message);
        }
        #endregion
        #region --------------------------------------------------- public method
        public override string DefaultWorkingDir => "C:\\Winclip\\Austausch\\Apo-Ident";
        public override string DefaultImportFileExtension => "-Out.txt";
        public override string DefaultExportFileExtension => "-In.txt";
        public override ProtocolType ProtocolType => ProtocolType.Lennartz;

        public override string ApplicationName => "Dr. Lennartz Laborprogramm";
        #endregion
    }
}
