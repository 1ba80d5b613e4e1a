/*
 * Filters report entries by the mode held in a ReportInfoFilter. The modes are a text search over
 * names, test id and CAS number, an expiry-date window, or a combined advanced search. The filters
 * are only composed with Where, so nothing runs until the result is enumerated. The lambdas read
 * the filter's values at that point, not when xApplySearch is called.
 */
using System.Collections;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Shapes;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using Obrinex.ApoIdent.Models;
using Obrinex.ApoIdentCore.Reporting.ReportData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrinex.ApoIdent.Helpers;

public static class EnumerableExtensions
{
  /// <summary>
  /// In Text and Expire mode the sequence is returned unfiltered when that mode's criteria are
  /// unset, so a blank filter shows every entry.
  /// </summary>
  public static IEnumerable<ReportInfo> xApplySearch(this IEnumerable<ReportInfo> report_infos, ReportInfoFilter report_info_filter)
  {
    switch (report_info_filter.FilterMode)
    {
      case FilterMode.Text: // free-text search
        {
          // One search string is tried against all four fields, ignoring case, and a hit in any
          // field keeps the entry.
          if (!string.IsNullOrWhiteSpace(report_info_filter.NameContains))
          {
            report_infos = report_infos.Where(report_info =>
                report_info.DefaultName.Contains(report_info_filter.NameContains, StringComparison.OrdinalIgnoreCase) ||
                report_info.LatinName.Contains(report_info_filter.NameContains, StringComparison.OrdinalIgnoreCase) ||
                report_info.TestId.Contains(report_info_filter.NameContains, StringComparison.OrdinalIgnoreCase) ||
                report_info.CasNumber.Contains(report_info_filter.NameContains, StringComparison.OrdinalIgnoreCase));
          }
        }
        break;


      case FilterMode.Expire:
        {
          // The expiry window applies only when both bounds are set, and both bounds are
          // inclusive. If either bound is missing, nothing is filtered.
          if (report_info_filter.MinExpireDate != null)
          {
            if (report_info_filter.MaxExpireDate != null)
            {
              report_infos = report_infos.Where(
                report_info => report_info.MinExpiryDate >= report_info_filter.MinExpireDate &&
                                report_info.MinExpiryDate <= report_info_filter.MaxExpireDate);
            }
          }
        }
        break;

      // Every mode other than Text and Expire goes through this combined filter, including
      // advanced and date search.
      default: // advanced search or date search
        {
          // All criteria are combined with AND. Each text criterion is skipped when blank, and the
          // expiry window counts only when both of its bounds exist. The report date must always
          // lie between MinDate and MaxDate inclusive, so those bounds must be wide enough for
          // entries to pass. The producer/supplier/batch text matches when it is found in any of
          // the producer-and-distributor, producer, distributor or batch fields.
          report_infos = report_infos.Where(
            report_info => (report_info_filter.MinExpireDate == null ||
                            report_info_filter.MaxExpireDate == null ||
                            (report_info.MinExpiryDate >= report_info_filter.MinExpireDate &&
                             report_info.MinExpiryDate <= report_info_filter.MaxExpireDate)) &&
                           report_info.Date >= report_info_filter.MinDate &&
                           report_info.Date <= report_info_filter.MaxDate &&
                           (string.IsNullOrWhiteSpace(report_info_filter.SubstanceName) ||
                            report_info.DefaultName.Contains(report_info_filter.SubstanceName,
                              StringComparison.OrdinalIgnoreCase) ||
                            report_info.LatinName.Contains(report_info_filter.SubstanceName,
                              StringComparison.OrdinalIgnoreCase)) &&
                           (string.IsNullOrWhiteSpace(report_info_filter.TestId) ||
                            report_info.TestId.Contains(report_info_filter.TestId, StringComparison.OrdinalIgnoreCase)) &&
                           (string.IsNullOrWhiteSpace(report_info_filter.CasNumber) ||
                            report_info.CasNumber.Contains(report_info_filter.CasNumber, StringComparison.OrdinalIgnoreCase)) &&
                           (string.IsNullOrWhiteSpace(report_info_filter.User) ||
                            report_info.Operator.Contains(report_info_filter.User, StringComparison.OrdinalIgnoreCase)) &&
                           (string.IsNullOrWhiteSpace(report_info_filter.Comment) ||
                            report_info.Comment.Contains(report_info_filter.Comment, StringComparison.OrdinalIgnoreCase))
                           && (string.IsNullOrWhiteSpace(report_info_filter.ProducerSupplierBatch) ||
                               report_info.ProducerAndDistributor.Contains(
                                 report_info_filter.ProducerSupplierBatch, StringComparison.OrdinalIgnoreCase) ||
                               report_info.Producer.Contains(report_info_filter.ProducerSupplierBatch, StringComparison.OrdinalIgnoreCase) ||
                               report_info.Distributor.Contains(report_info_filter.ProducerSupplierBatch, StringComparison.OrdinalIgnoreCase) ||
                               report_info.Batch.Contains(report_info_filter.ProducerSupplierBatch, StringComparison.OrdinalIgnoreCase))
          );
        }
        break;
    }

    return report_infos;
  }
}
