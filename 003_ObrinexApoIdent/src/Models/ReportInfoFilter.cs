/*
 * Holds the criteria for a filtered, paged query of report entries: text filters, a date range, an
 * optional expiry-date range, paging values and a filter mode.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Obrinex.ApoIdent.Models
{
    public partial class ReportInfoFilter : ObservableObject
    {

        [ObservableProperty]
        private string nameContains = string.Empty;

        [ObservableProperty]
        public string? substanceName;
        [ObservableProperty]
        public string? testId;
        [ObservableProperty]
        public string? casNumber;
        [ObservableProperty]
        public string? user;
        [ObservableProperty]
        public string? producerSupplierBatch;
        [ObservableProperty]
        public string? comment;

        /// <summary>
        /// These two dates are non-nullable, so they start at default(DateTimeOffset) unless set,
        /// while the expiry dates below can be left null.
        /// </summary>
        [ObservableProperty]
        private DateTimeOffset maxDate;
        [ObservableProperty]
        private DateTimeOffset minDate;
        [ObservableProperty]
        private DateTimeOffset? maxExpireDate;
        [ObservableProperty]
        private DateTimeOffset? minExpireDate;
        /// <summary>
        /// Paging starts at page 1 with 50 entries per page.
        /// </summary>
        [ObservableProperty]
        public int page = 1;
        [ObservableProperty]
        public int pageSize = 50;
        /// <summary>
        /// Starts at 0.
        /// </summary>
        [ObservableProperty]
        public int filterMode;
    }
}
