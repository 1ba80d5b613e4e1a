using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Obrinex.Unix;
using Obrinex.PdfLib;
using Obrinex.PdfPrint;

using Obrinex.ApoIdentCore.Reporting.ReportData;

namespace Obrinex.ApoIdentCore.Reporting.ExpiryListPrint
{
  /// <summary>
  /// The expiry list of archived reports: a PDF table of the tested substances with their expiry
  /// dates, in the order of the archive list, which Print writes and sends to the printer.
  /// </summary>
  public class ExpiryList
  {
    private readonly string company;

    /// <summary>
    /// Reports by their position in the archive list.
    /// </summary>
    private readonly SortedList<int, ReportInfo> entries = new SortedList<int, ReportInfo>();

    /// <summary>
    /// company heads the list; file_name is the PDF to write, a temporary file where empty.
    /// </summary>
    public ExpiryList(string company, string file_name)
    {
      this.company = company;
      FileName = string.IsNullOrEmpty(file_name) ? Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf") : file_name;
    }

    public string FileName { get; }

    /// <summary>
    /// Adds the report at position index of the archive list; a report without expiry date is
    /// left out.
    /// </summary>
    public void Add(ReportInfo report_info, int index)
    {
      if (report_info.MinExpiryDate != DateTime.MinValue)
      {
        entries[index] = report_info;
      }
    }

    /// <summary>
    /// The reports of the list in archive order.
    /// </summary>
    public IEnumerable<ReportInfo> Get()
    {
      return entries.Values;
    }

    /// <summary>
    /// Writes the list to FileName and prints it.
    /// </summary>
    public void Print()
    {
      var document = new Layout(PdfPageSizes.A4_LANDSCAPE, FileName);
      document.FooterLeftText = DateTime.Now.ToString("d");
      document.TableHeaderBackgroungColor = PdfColors.LightGray;

      double y_position = document.AddTitle(Catalog.GetString("Expiry list"));

      document.SetFont(PdfFontTypes.HELVETICA, 11, PdfColors.Black);
      document.AddParagraph(company ?? string.Empty);

      // The "No." column is the position in the archive list, so a row can be found there again.
      var header = new[]
      {
        new Layout.HeaderColumn(Catalog.GetString("No."), Layout.ColumnWidthWrap.ExtraSmall),
        new Layout.HeaderColumn(Catalog.GetString("Substance"), Layout.ColumnWidthWrap.ExtraWide),
        new Layout.HeaderColumn(Catalog.GetString("Test ID"), Layout.ColumnWidthWrap.Normal),
        new Layout.HeaderColumn(Catalog.GetString("Batch"), Layout.ColumnWidthWrap.Normal),
        new Layout.HeaderColumn(Catalog.GetString("Producer"), Layout.ColumnWidthWrap.Wide),
        new Layout.HeaderColumn(Catalog.GetString("Test date"), Layout.ColumnWidthWrap.Normal),
        new Layout.HeaderColumn(Catalog.GetString("Expiry date"), Layout.ColumnWidthWrap.Normal)
      };

      var rows = entries.Select(entry => new[]
      {
        (entry.Key + 1).ToString(),
        entry.Value.DefaultName,
        entry.Value.TestId,
        entry.Value.Batch,
        entry.Value.Producer,
        entry.Value.Date.ToString("d"),
        entry.Value.MinExpiryDate.ToString("d")
      });

      document.CreateLongTable(header, rows, null, Layout.TableHeaderType.Horizontal, y_position + 25, false);
      document.Save();

      PdfPrinting.Print(FileName);
    }
  }
}
