/*
 * Builds a read-only table of localized label and value pairs describing one archived report, for
 * display in an information dialog. Every entry is filled once in the constructor.
 */
using Obrinex.Unix;
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentCore;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels
{
    public partial class ArchiveInfoViewModel : DialogViewModel
    {
        /// <summary>
        /// Filled through the backing field in the constructor, before any binding, so no change
        /// notification is raised for these additions.
        /// </summary>
        [ObservableProperty]
        private Dictionary<string, string> info = new();

        [ObservableProperty]
        private string title;

        public ArchiveInfoViewModel(AppControl control, Obrinex.ApoIdentCore.Reporting.ReportData.ReportInfo report_info) : base(control)
        {
            Title = Catalog.GetString("Information");

            // Keys are the translated labels, so they must stay distinct after translation;
            // Dictionary.Add throws on a duplicate key.
            info.Add(Catalog.GetString("Test ID:"), report_info.TestId);
            info.Add(Catalog.GetString("Primary name:"), report_info.DefaultName);
            info.Add(Catalog.GetString("Latin name:"), report_info.LatinName);
            // The "d" format gives the short date pattern of the current culture.
            info.Add(Catalog.GetString("Timestamp:"), report_info.Date.ToString("d"));
            info.Add(Catalog.GetString("Report:"), report_info.PdfFileFullName);
            info.Add(Catalog.GetString("Spectrum file:"), report_info.CsvFileFullName);
            info.Add(Catalog.GetString("Comment:"), report_info.Comment);
            info.Add(Catalog.GetString("Batch:"), report_info.Batch);
            info.Add(Catalog.GetString("Expiry date:"), GetExpiryDate(report_info.MinExpiryDate));
            info.Add(Catalog.GetString("Producer:"), report_info.ProducerAndDistributor);
            info.Add(Catalog.GetString("CAS Number:"), report_info.CasNumber);
            // The boolean customer result is shown as a translated "Yes" or "No".
            info.Add(Catalog.GetString("Identified:"), report_info.CustomerResult ? Catalog.GetString("Yes") : Catalog.GetString("No"));
        }

        private string GetExpiryDate(DateTime date)
        {
            // DateTime.MinValue stands for no expiry date and is shown as "-". Any other value
            // uses the short date format.
            if (date != DateTime.MinValue) return date.ToString("d");
            return "-";
        }
	}
}
