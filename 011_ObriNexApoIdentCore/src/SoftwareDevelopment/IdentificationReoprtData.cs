/*
 * Holds fixed sample values for an identification report used in development report mode,
 * including a 10.5 mg reference quantity, a five-month grace period, a weighing correction factor
 * of 1.02 and a BAK marking of NONE. DevelopmentSupport.GetReportData returns it for any model
 * class id that the cannabis or generic data does not claim, so its own Ids entry is not consulted
 * in that lookup. Numbers are current-culture strings, and the dates are set relative to
 * construction time.
 */
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCore.SoftwareDevelopment.Spectra;
using System;
using System.Collections.Generic;

namespace Obrinex.ApoIdentCore.SoftwareDevelopment
{
    public class IdentificationReoprtData : IAnalysisId
    {
        public string CasNumber { get; set; } = "01234567";
        public string Manufacturer { get; set; } = "Example Pharma";
        public string BatchNumber { get; set; } = "AK_47";
        public ReferenceQuantityEntry Quantity { get; set; } = new ReferenceQuantityEntry() { QuantityValue = 10.5.ToString(), QuatityUnit = ReferenceQuantityTypes.MilliGramm };
        public string Supplier { get; set; } = "ObriNex";
        public string Price { get; set; } = 100.0.ToString();
        public string Currency { get; set; } = "EUR";        
        public DateTime ExpiryDate { get; set; } = DateTime.Now.AddDays(10);
        public GracePeriodEntry GracePeriod { get; set; } = new GracePeriodEntry() { GracePeriodValue = 5.ToString(), GracePeriodUnit = GracePeriodTypes.Months };
        public string WeighingCorrectionFactor { get; set; } = 1.02.ToString();
        public DateTime DeliveryDate { get; set; } = DateTime.Now.AddDays(-10);
        public BAKMarkingState BakMarking { get; set; } = BAKMarkingState.NONE;

        public IdentificationReoprtData()
        {
            Ids = new HashSet<string>
            {
                "ANY_ID"
            };
        }

        public HashSet<string> Ids { get; set; }
    }
}
