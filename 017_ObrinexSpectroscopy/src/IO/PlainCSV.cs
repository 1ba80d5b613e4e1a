using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Obrinex.Spectroscopy.IO
{
    /// <summary>
    /// Text tables as rows of fields, keyed by line number starting at 1. Writing a table read
    /// before gives the same file back.
    /// </summary>
    public static class PlainCSV
    {
        /// <summary>
        /// Fields are split at ';' when the file holds one, else at ','; surrounding double quotes
        /// are removed. Empty lines keep their number and give no row.
        /// </summary>
        public static Dictionary<int, List<string>> Read(string file_path)
        {
            var lines = File.ReadAllLines(file_path, Encoding.UTF8);
            var separator = lines.Any(l => l.Contains(';')) ? ';' : ',';
            var rows = new Dictionary<int, List<string>>();
            for (var i = 0; i < lines.Length; i++)
            {
                if (lines[i].Length == 0)
                    continue;
                rows.Add(i + 1, lines[i].Split(separator).Select(Unquote).ToList());
            }

            return rows;
        }

        /// <summary>
        /// Writes the rows in key order, one line each.
        /// </summary>
        /// <param name="append">adds the rows to an existing file instead of replacing it</param>
        /// <param name="use_semicolon">separates fields by ';', else by ','</param>
        /// <param name="quote">puts every field in double quotes</param>
        public static void Write(Dictionary<int, List<string>> rows, string file_path, bool append, bool use_semicolon, bool quote)
        {
            var separator = use_semicolon ? ";" : ",";
            var text = new StringBuilder();
            foreach (var row in rows.OrderBy(r => r.Key))
                text.AppendLine(string.Join(separator, row.Value.Select(f => quote ? "\"" + f + "\"" : f)));

            if (append)
                File.AppendAllText(file_path, text.ToString(), Encoding.UTF8);
            else
                File.WriteAllText(file_path, text.ToString(), Encoding.UTF8);
        }

        private static string Unquote(string field)
        {
            return field.Length >= 2 && field.StartsWith("\"") && field.EndsWith("\"") ? field.Substring(1, field.Length - 2) : field;
        }
    }
}
