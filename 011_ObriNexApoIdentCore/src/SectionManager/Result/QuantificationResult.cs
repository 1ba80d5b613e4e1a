/*
 * Builds one PlsnReportResult per model of the given PlsnApplication and later fills those entries
 * from a result set. SetResult stores the result set, gets a classifier from the application and
 * then passes each model's single result and a shared validity flag into its entry. Reset drops
 * that data again but keeps the entries. Every change ends with Update on the entry. Without an
 * application the list stays empty, and SetResult needs the application to be set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.AnalysisModule.PlsStructure;

namespace Obrinex.ApoIdentCore.SectionManager.Result;

public class QuantificationResult
{
    public QuantificationResult(PlsnApplication plsn_application = null)
    {
        PlsnApplication = plsn_application;
        if (PlsnApplication == null)
        {
            return;
        }
        // Reassigns the application's own ModelData, so its list order changes too. ReportResults
        // then follow ascending Order, and equal Order values keep their earlier order.
        PlsnApplication.ModelData = PlsnApplication.ModelData.OrderBy(m => m.Order).ToList();


        foreach (var model in PlsnApplication.ModelData)
        {
            var report_result = new PlsnReportResult
            {
                PlsnModelData   = model,
                PlsnSep         = PlsnApplication.Sep,
            };
            
            // Called before any result exists, so each entry first shows its model with no result.
            report_result.Update();

            ReportResults.Add(report_result);
        }
    }
    
    public void SetResult(PlsnResultSet plsn_result_set)
    {
        PlsnResultSet = plsn_result_set;
        // Must come before SetReportResultData, which reads PlsnClassifier for every entry.
        PlsnClassifier = PlsnApplication.Classify(plsn_result_set);
        SetReportResultData();
    }

    private void SetReportResultData()
    {
        foreach (var plsn_report_result in ReportResults)
        {
            // Single throws unless exactly one single result carries this model's Id, so the
            // result set must hold one result per model.
            plsn_report_result.PlsnSingleResult = PlsnResultSet.SingleResults.Single(s => s.ModelId == plsn_report_result.PlsnModelData.Id);
            // The same flag goes to every entry because it depends only on the classifier, not on
            // the model.
            plsn_report_result.HasValidResult   = PlsnClassifier.Id != "NoClassifierResult";

            plsn_report_result.Update();
        }
    }

    /// <summary>
    /// Leaves ReportResults and their models in place, so a later SetResult can refill the same
    /// entries.
    /// </summary>
    public void Reset()
    {
        PlsnResultSet  = null; 
        PlsnClassifier = null;

        foreach (var plsn_report_result in ReportResults)
        {
            plsn_report_result.PlsnSingleResult = null;
            plsn_report_result.HasValidResult = false;
            plsn_report_result.Update();
        }
    }

    public string NumberOfSigma               => PlsnApplication.Sep.NumberOfSigma.ToString();
    public string StandardStatisticalPercentage => PlsnApplication.Sep.GetStandardStatisticalPercentage().ToString("f1");
    
    public bool HasResult    => PlsnResultSet != null;
    /// <summary>
    /// Reads PlsnClassifier.Id directly, so it needs SetResult to have run first, unlike HasResult.
    /// </summary>
    public bool HasValidResult => PlsnClassifier.Id != "NoClassifierResult";

    private PlsnApplication PlsnApplication { get; set; }
    private PlsnClassifier  PlsnClassifier  { get; set; }
    public string ClassificationName => PlsnClassifier?.Name ?? string.Empty;
    private PlsnResultSet   PlsnResultSet   { get; set; }
    public DateTime           Date                   => PlsnResultSet?.Date ?? DateTime.MinValue;
    public string             Identifier             => PlsnResultSet?.Identifier ?? string.Empty;
    public string             AnalysisMethodeVersion => PlsnResultSet?.AnalysisMethodeVersion ?? string.Empty;

    public List<PlsnReportResult> ReportResults { get; private set; } = new List<PlsnReportResult>();
    
    public string Version => PlsnResultSet?.AnalysisMethodeVersion ?? string.Empty;
}
