/*
 * Static helpers for report pages: footer entries, and an identifier built from a device serial
 * and a timestamp.
 */
using Obrinex.Common;
using Obrinex.Unix;

using System;

namespace Obrinex.PdfLib
{
  public class Report
  {
    public static void AddFooterTo(Layout document, string report_number, int page_number, int page_number_max)
    {
      document.SetFont(PdfFontTypes.HELVETICA, 6, PdfColors.Black);
      document.YPosition = document.InnerPageHeight;

      document.AddFooter(DefaultNames.Obrinex.ADDRESS);
      string page_info = String.Format(Catalog.GetString("Page {0}/{1}"), page_number, page_number_max);
      document.AddFooter(page_info, PdfTextAlignments.Right);
      string report_info = Catalog.GetString("Report number") + ": " + report_number;
      document.AddFooter(report_info, PdfTextAlignments.Center);
    }

    public static string ReportNumber(string device_serial, DateTime date)
    {
      // Spaces in the serial become underscores and the time uses hyphens instead of colons, so
      // serial "AB 12" gives "AB_12_" followed by the yyyy-MM-ddTHH-mm-ss form.
      return string.Format("{0}_{1}", device_serial.Replace(' ', '_'), date.ToString("yyyy-MM-ddTHH-mm-ss"));
    }
  }
}
