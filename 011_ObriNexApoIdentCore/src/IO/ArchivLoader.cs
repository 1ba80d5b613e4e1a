/*
 * Collects report metadata from an archive that is split into year folders. It scans the direct
 * subdirectories of the root whose names look like 20xx, opens each XML file in their
 * .QueryMetaData folder and parses it with ReportInfo.Read. A file that fails to open or parse is
 * logged to standard error and skipped, so the result holds only the parsed entries and may be
 * empty. The file system is passed in as IFileSystem.
 */
using System;
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Text.RegularExpressions;
using Obrinex.ApoIdentCore.Reporting.ReportData;

namespace Obrinex.ApoIdentCore.IO
{
  public class ArchivLoader
  {
    public static IEnumerable<ReportInfo> LoadQueries(string root_dir, IFileSystem file_system)
    {
      if (root_dir == null)
        throw new ArgumentNullException(nameof(root_dir));

      if (file_system == null)
        throw new ArgumentNullException(nameof(file_system));

      string archiv = root_dir;
      var queries = new List<ReportInfo>();
      var year_regex = new Regex(@"^20\d{2}$", RegexOptions.Compiled);

      foreach (string directory in file_system.Directory.GetDirectories(archiv))
      {
        string dir = file_system.Path.GetFileName(directory);

        // The pattern is anchored at both ends: 2023 passes, while 1999, 20234 and 2023a are
        // skipped.
        if (dir != null && !year_regex.IsMatch(dir))
          continue;

        string query_meta_data_dir = file_system.Path.Combine(directory, ".QueryMetaData");

        if (!file_system.Directory.Exists(query_meta_data_dir))
          continue;

        foreach (string query_info in file_system.Directory.GetFiles(query_meta_data_dir, "*.xml"))
        {
          try
          {
            // The stream is disposed as soon as the entry has been parsed, even when parsing
            // throws.
            using (var fs = file_system.File.OpenRead(query_info))
            {
              ReportInfo ri = ReportInfo.Read(query_info, fs);
              queries.Add(ri);
            }
          }
          catch (Exception ex)
          {
            Console.Error.WriteLine($"Error while reading query meta data from file {query_info}: {ex}");
          }
        }
      }

      return queries;
    }
  }
}
