/*
 * Writes a set of files into a zip archive, each under a sanitized entry name, and admits only PDF
 * and CSV files whose names carry a recent time stamp. Export keeps the day limit in static state
 * that ZipCondition reads, so the filter always uses the limit from the latest Export call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Obrinex.Common.IO;

namespace Obrinex.ApoIdentCore.IO
{
  public static class ReferencesArchive
  {
    private static Dictionary<string, string> CompressItems { get; set; }

    private static Zip ZipArchive { get; set; }

    private static int Days { get; set; }

    public static void Export(Dictionary<string, string> compress_items, string export_file, int ndays)
    {
      CompressItems = compress_items;
      Days = ndays;

      ZipArchive = new Zip(export_file, true);
      ZipArchive.AddToArchiveCondition = ZipCondition;

      // Keys are source paths and values are the entry names inside the archive.
      foreach (string file in compress_items.Keys)
        ZipArchive.Add(file, FileIOHelper.ConvertToValidFilename(compress_items[file]));

      ZipArchive.Finish();
    }

    private static bool ZipCondition(string file)
    {
      string extension = Path.GetExtension(file).ToLower();

      if (extension != ".pdf" && extension != ".csv")
        return false;

      var regex = new Regex(@"[0-9][0-9][0-9][0-9]-[0-9][0-9]-[0-9][0-9]_[0-9][0-9]-[0-9][0-9]-[0-9][0-9]");
      string filename = Path.GetFileName(file);

      var match = regex.Match(filename);

      if (!match.Success)
        return false;

      // A stamp 40 days and 5 hours old gives span.Days = 40, which is rejected when Days is 30; a
      // negative Days keeps every stamped file. A matching but impossible stamp, such as month 13,
      // makes ParseExact throw.
      TimeSpan span = DateTime.Now - DateTime.ParseExact(match.Value, "yyyy-MM-dd_HH-mm-ss", null);
      if (Days > -1 && span.Days > Days)
        return false;

      return true;
    }
  }
}
