/*
 * Saves a spectrum's absorbance as '#Key;value' header lines followed by x;y points, and reads
 * such text back into a new Spectrum. Read sorts each trimmed line into a header value, a comment
 * line or a point from TryParsePoint, and applies the header only after the whole stream is read.
 * Write formats numbers in the spectrum's culture, while Read parses them with the invariant
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Obrinex.Spectroscopy.IO
{
    /// <summary>
    /// Spectrum files: header lines "#Key;value" (Id, Creator, Timestamp, ProbeType,
    /// SpectrumType, Culture and one "#Comment;..." line per comment line), then one point
    /// "x;y" per line, numbers in the spectrum's culture. Reading also takes points separated by
    /// ',' or tabs, decimal commas beside ';' and skips lines that are no points (column titles).
    /// </summary>
    public static class CSV
    {
        private const char SEPARATOR = ';';

        public static void Write(Spectrum spectrum, string file_path)
        {
            // A null culture falls back to the invariant one; its name goes into the Culture
            // header, which Read sets on the spectrum again.
            var culture = spectrum.CultureInfo ?? CultureInfo.InvariantCulture;
            var text = new StringBuilder();
            text.AppendLine("#Id;" + spectrum.Id);
            text.AppendLine("#Creator;" + spectrum.Creator);
            // The round-trip format keeps the DateTime kind, which Read restores with
            // DateTimeStyles.RoundtripKind.
            text.AppendLine("#Timestamp;" + spectrum.Timestamp.ToString("o", CultureInfo.InvariantCulture));
            text.AppendLine("#ProbeType;" + spectrum.ProbeType);
            text.AppendLine("#SpectrumType;" + spectrum.SpectrumType);
            text.AppendLine("#Culture;" + culture.Name);
            // Each non-empty comment line becomes its own #Comment line with a trailing '\r'
            // removed; e.g. "a\n\nb" gives "#Comment;a" and "#Comment;b", read back as "a\nb\n".
            foreach (var line in (spectrum.Comment ?? string.Empty).Split('\n').Where(l => l.Length > 0))
                text.AppendLine("#Comment;" + line.TrimEnd('\r'));
            // Column titles; Read skips this line because neither field parses as a number.
            text.AppendLine("nm;A");
            var absorbance = spectrum.Absorbance;
            for (var i = 0; i < absorbance.Count; i++)
                text.AppendLine(absorbance.X[i].ToString("R", culture) + SEPARATOR + absorbance.Y[i].ToString("R", culture));
            File.WriteAllText(file_path, text.ToString(), Encoding.UTF8);
        }

        public static Spectrum Read(string file_path)
        {
            using var stream = File.OpenRead(file_path);
            return Read(stream);
        }

        /// <summary>
        /// Throws InvalidSpectrumException when the stream holds no point.
        /// </summary>
        public static Spectrum Read(Stream stream)
        {
            var header = new Dictionary<string, string>();
            var comment = new StringBuilder();
            var x = new List<double>();
            var y = new List<double>();
            using var reader = new StreamReader(stream, Encoding.UTF8);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.StartsWith("#"))
                {
                    // At most two parts, so a value may hold ';': "#Comment;x;y" gives key
                    // "Comment" and value "x;y".
                    var parts = line.Substring(1).Split(new[] { SEPARATOR }, 2);
                    var value = parts.Length > 1 ? parts[1] : string.Empty;
                    if (parts[0] == "Comment")
                        comment.Append(value).Append('\n');
                    else
                        header[parts[0]] = value;
                    continue;
                }

                if (TryParsePoint(line, out var point_x, out var point_y))
                {
                    x.Add(point_x);
                    y.Add(point_y);
                }
            }

            if (x.Count == 0)
                throw new InvalidSpectrumException("The spectrum file contains no data points.");

            var spectrum = new Spectrum(new DataSet(x, y)) { Comment = comment.ToString() };
            // The new DataSet got a fresh Id; a non-empty Id header replaces it on spectrum and
            // absorbance alike, so both still match.
            if (header.TryGetValue("Id", out var id) && id.Length > 0)
                spectrum.Id = spectrum.Absorbance.Id = id;
            if (header.TryGetValue("Creator", out var creator))
                spectrum.Creator = creator;
            // Without this header the timestamp stays at the time of reading; a malformed value
            // throws.
            if (header.TryGetValue("Timestamp", out var timestamp))
                spectrum.Timestamp = DateTime.Parse(timestamp, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (header.TryGetValue("ProbeType", out var probe_type))
                spectrum.ProbeType = Enum.Parse<ProbeType>(probe_type);
            if (header.TryGetValue("SpectrumType", out var spectrum_type))
                spectrum.SpectrumType = Enum.Parse<SpectrumType>(spectrum_type);
            if (header.TryGetValue("Culture", out var culture))
                spectrum.CultureInfo = CultureInfo.GetCultureInfo(culture);
            return spectrum;
        }

        /// <summary>
        /// "1000;0,5" and "1000;0.5", "1000,0.5" and "1000\t0.5" each give (1000, 0.5).
        /// </summary>
        private static bool TryParsePoint(string line, out double x, out double y)
        {
            // The out values must be set on every path, since the check below can return before
            // TryParse assigns them.
            x = y = 0;
            string[] fields;
            // With ';' in the line every ',' is a decimal comma; otherwise a tab, then a ','
            // separates the fields, so only ';' lines may use decimal commas.
            if (line.Contains(SEPARATOR))
                fields = line.Split(SEPARATOR).Select(f => f.Replace(',', '.')).ToArray();
            else if (line.Contains('\t'))
                fields = line.Split('\t');
            else
                fields = line.Split(',');

            const NumberStyles style = NumberStyles.Float;
            // Fields after the second are ignored; fewer than two fields or a non-number gives
            // false, and Float accepts an exponent like "1e3" but no group separators.
            return fields.Length >= 2
                && double.TryParse(fields[0].Trim(), style, CultureInfo.InvariantCulture, out x)
                && double.TryParse(fields[1].Trim(), style, CultureInfo.InvariantCulture, out y);
        }
    }
}
