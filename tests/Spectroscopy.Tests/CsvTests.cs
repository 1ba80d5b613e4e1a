/*
 * Tests reading and writing spectra as CSV, and plain CSV rows. Header lines starting with # give
 * the spectrum's fields, the other lines give points, and a written spectrum must read back the
 * same. Each test gets its own instance, so each gets a fresh temporary directory that Dispose
 * deletes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.IO;

namespace Spectroscopy.Tests
{
    public class CsvTests : IDisposable
    {
        private readonly string dir = Directory.CreateTempSubdirectory("spectro_csv_").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        private string WriteFile(string text)
        {
            // A new GUID per file keeps several files of one test apart.
            var path = Path.Combine(dir, Guid.NewGuid() + ".csv");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ReadGivesPointsAndHeaderOfASpectrumFile()
        {
            var path = WriteFile(
                "#Id;sample_1\n#ProbeType;Bf\n#SpectrumType;Fluid\n#Timestamp;2024-03-01T10:20:30\n" +
                "#Comment;[Apo-Ident::Batch]B1\n#Comment;[Apo-Ident::User]me\n" +
                "nm;A\n1000;0,125\n1002;0,25\n1004;-0,5\n");

            // Each #Comment line is added to Comment with a newline after it, and values written
            // with a decimal comma, such as 0,125, are read as 0.125.
            var spectrum = CSV.Read(path);

            Assert.Equal(new[] { 1000.0, 1002.0, 1004.0 }, spectrum.Absorbance.X);
            Assert.Equal(new[] { 0.125, 0.25, -0.5 }, spectrum.Absorbance.Y);
            Assert.Equal("sample_1", spectrum.Id);
            Assert.Equal("sample_1", spectrum.Absorbance.Id);
            Assert.Equal(ProbeType.Bf, spectrum.ProbeType);
            Assert.Equal(SpectrumType.Fluid, spectrum.SpectrumType);
            Assert.Equal(new DateTime(2024, 3, 1, 10, 20, 30), spectrum.Timestamp);
            Assert.Equal("[Apo-Ident::Batch]B1\n[Apo-Ident::User]me\n", spectrum.Comment);
        }

        /// <summary>
        /// Comma, tab and semicolon are all taken as separators, and a title line and an empty line
        /// are skipped.
        /// </summary>
        [Theory]
        [InlineData("1000,0.5\n1001,1.5\n")]
        [InlineData("1000\t0.5\n1001\t1.5\n")]
        [InlineData("Wavelength;Absorbance\n1000;0.5\n\n1001;1.5\n")]
        public void ReadTakesCommaTabAndSemicolonSeparatedPointsAndSkipsTitles(string text)
        {
            var spectrum = CSV.Read(new MemoryStream(Encoding.UTF8.GetBytes(text)));

            Assert.Equal(new[] { 1000.0, 1001.0 }, spectrum.Absorbance.X);
            Assert.Equal(new[] { 0.5, 1.5 }, spectrum.Absorbance.Y);
        }

        [Fact]
        public void ReadOfAFileWithoutPointsThrows()
        {
            // The title and # lines alone give no points, which must throw
            // InvalidSpectrumException.
            Assert.Throws<InvalidSpectrumException>(() => CSV.Read(WriteFile("nm;A\n#Id;x\n")));
        }

        [Fact]
        public void WrittenSpectrumReadsBackInItsCulture()
        {
            var spectrum = new Spectrum(new DataSet(new[] { 1000.0, 1001.0 }, new[] { 0.123456789, -2.5 }))
            {
                CultureInfo = CultureInfo.GetCultureInfo("de-DE"),
                ProbeType = ProbeType.PassiveSD,
                Creator = "Finder",
                Comment = "[Apo-Ident::Confidence]0,9\n[Apo-Ident::TestId]42"
            };
            var path = Path.Combine(dir, "out.csv");

            CSV.Write(spectrum, path);
            var read = CSV.Read(path);

            // The de-DE culture writes a decimal comma and all nine decimals, and the Y values
            // read back exactly.
            Assert.Contains("1000;0,123456789", File.ReadAllText(path));
            Assert.Equal(spectrum.Absorbance.Y, read.Absorbance.Y);
            Assert.Equal(spectrum.Id, read.Id);
            Assert.Equal(ProbeType.PassiveSD, read.ProbeType);
            Assert.Equal("Finder", read.Creator);
            Assert.Equal("de-DE", read.CultureInfo.Name);
            Assert.Equal(spectrum.Timestamp, read.Timestamp);
            // Comment comes back with a newline after its last line.
            Assert.Equal("[Apo-Ident::Confidence]0,9\n[Apo-Ident::TestId]42\n", read.Comment);
        }

        [Fact]
        public void PlainCsvReadsRowsByLineNumberFromOne()
        {
            var path = WriteFile("K1;\"Aspirin\";;31.12.2025\n\nK2;Urea\n");

            var rows = PlainCSV.Read(path);

            // Keys are line numbers counted from 1; the empty second line gives no row but still
            // counts.
            Assert.Equal(new[] { 1, 3 }, rows.Keys);
            // Quotes around a field are removed and an empty field stays as an empty string.
            Assert.Equal(new[] { "K1", "Aspirin", "", "31.12.2025" }, rows[1]);
            Assert.Equal(new[] { "K2", "Urea" }, rows[3]);
        }

        [Fact]
        public void PlainCsvWriteGivesTheRowsBackOnRead()
        {
            var path = Path.Combine(dir, "exchange-In.txt");
            var rows = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>>
            {
                { 1, new() { "K1", "Aspirin", "", "/tmp/report.pdf" } }
            };

            PlainCSV.Write(rows, path, false, true, false);

            // The row is written with semicolons, without quoting, and ends with the platform's
            // newline.
            Assert.Equal("K1;Aspirin;;/tmp/report.pdf" + Environment.NewLine, File.ReadAllText(path));
            Assert.Equal(rows[1], PlainCSV.Read(path)[1]);
        }
    }
}
