/*
 * Holds fixed sample values for a cannabis-type report used in development report mode, including
 * a 10.5 mg reference quantity, a five-month grace period, THC and CBD values and a BAK marking of
 * NONE. Numbers are stored as current-culture strings, so 10.5 becomes "10,5" under a
 * comma-decimal culture. Both dates are read from the clock at construction: expiry is 10 days
 * after it and delivery 10 days before.
 */
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCore.SoftwareDevelopment.Spectra;
using System;
using System.Collections.Generic;

namespace Obrinex.ApoIdentCore.SoftwareDevelopment
{
    public class CannabisReportData : IAnalysisId
    {
        public string CasNumber { get; set; } = "01234567";
        public string Manufacturer { get; set; } = "Example Pharma";
        public string BatchNumber { get; set; } = "AK_47";
        public ReferenceQuantityEntry Quantity { get; set; } = new ReferenceQuantityEntry() { QuantityValue = 10.5.ToString(), QuatityUnit = ReferenceQuantityTypes.MilliGramm};
        public string Supplier { get; set; } = "ObriNex";
        public string Price { get; set; } = 100.0.ToString();
        public string Currency { get; set; } = "EUR";
        public string Variety { get; set; } = "Any variety";
        public DateTime ExpiryDate { get; set; } = DateTime.Now.AddDays(10);
        public GracePeriodEntry GracePeriod { get; set; } = new GracePeriodEntry() { GracePeriodValue = 5.ToString(), GracePeriodUnit = GracePeriodTypes.Months };
        public string THC { get; set; } = 10.2.ToString();
        public string CBD { get; set; } = 8.2.ToString();
        public DateTime DeliveryDate { get; set; } = DateTime.Now.AddDays(-10);
        public BAKMarkingState BakMarking { get; set; } = BAKMarkingState.NONE;

        public CannabisReportData()
        {
            // GetReportData checks this set first, so the id listed here selects this data ahead
            // of the generic and identification data.
            Ids = new HashSet<string>
            {
                "PLSA_001"
            };
        }

        public HashSet<string> Ids { get; set; }
    }
}
