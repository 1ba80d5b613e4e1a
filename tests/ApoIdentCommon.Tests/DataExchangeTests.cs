/*
 * Tests the third-party data exchange. The file-based variant imports semicolon-separated
 * "-Out.txt" files from its working directory as data sets keyed by file name. ExportFile answers
 * the current data set by deleting its "-Out" file and writing an "-In" file with the given path
 * filled in. The other variant has no directory and refuses both directions. The last test
 * round-trips the settings through an XML node, including the fallbacks for a blank directory and
 * an unknown type.
 */
using System;
using System.IO;
using System.Xml;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;

namespace ApoIdentCommon.Tests
{
  public class DataExchangeTests
  {
    [Fact]
    public void LennartzExchangeFilesAreImportedAndAnsweredWithTheProtocol()
    {
      using var dir = new TempDir();
      File.WriteAllText(dir.File("4711-Out.txt"),
        "4711;Pfefferminzblätter;OBX-0815;Caesar & Loretz;B-12345;Verfall;31.12.2027;1234567;Meier\n");
      // Eleven fields: the tenth is empty and the eleventh, 0.98, is the weight correction factor.
      // The first file has only nine fields and so has no factor.
      File.WriteAllText(dir.File("4712-Out.txt"),
        "4712;Kamillenblüten;OBX-0816;Fagron;B-2;Verfall;01.06.2026;7654321;Schulz;;0.98\n");
      // Lacks the "-Out" suffix, so the import leaves it out and Count stays 2.
      File.WriteAllText(dir.File("ignored.txt"), "not an exchange file");

      var exchange = new DataExchangeLennartz { WorkingDirPath = dir.Path };
      exchange.ImportFiles();

      Assert.Equal(2, exchange.Count);
      var data = exchange["4711-Out.txt"];
      Assert.Equal("4711", data.ThirdPartyKey);
      Assert.Equal("Pfefferminzblätter", data.PrimarySubstanceName);
      Assert.Equal("OBX-0815", data.ObrinexSubstanceId);
      Assert.Equal("Caesar & Loretz", data.Producer);
      Assert.Equal("B-12345", data.BatchNumber);
      // The seventh field is read as day.month.year.
      Assert.Equal(new DateTime(2027, 12, 31), data.ExpirationDate);
      Assert.Equal("1234567", data.CasNumber);
      Assert.Equal("Meier", data.User);
      Assert.Equal("Dr. Lennartz Laborprogramm", data.Application);
      Assert.False(data.HasWeightCorrFactor);
      // Check returns an empty string for a complete data set and a message otherwise.
      Assert.Equal(string.Empty, data.Check());
      Assert.True(exchange["4712-Out.txt"].HasWeightCorrFactor);
      Assert.Equal("0.98", exchange["4712-Out.txt"].WeightCorrFactor);

      // ExportFile answers the data set picked by CurrentDataSetKey. The path goes into the empty
      // tenth field and the correction factor stays last.
      exchange.CurrentDataSetKey = "4712-Out.txt";
      exchange.ExportFile("/archive/2026/4712.pdf");
      Assert.False(File.Exists(dir.File("4712-Out.txt")));
      Assert.Equal("4712;Kamillenblüten;OBX-0816;Fagron;B-2;Verfall;01.06.2026;7654321;Schulz;/archive/2026/4712.pdf;0.98",
        File.ReadAllText(dir.File("4712-In.txt")).TrimEnd());
    }

    [Fact]
    public void MalformedExchangeFileIsSkippedAndABadDateFailsTheCheck()
    {
      using var dir = new TempDir();
      // Only four fields: the import skips this file rather than throwing.
      File.WriteAllText(dir.File("short-Out.txt"), "1;Salbeiblätter;OBX-1;Fagron\n");
      // A year-first date leaves ExpirationDate null, and Check reports it instead of the import
      // failing.
      File.WriteAllText(dir.File("date-Out.txt"), "2;Salbeiblätter;OBX-1;Fagron;B-1;Verfall;2027-12-31;;Meier\n");
      // An empty ninth field leaves no user name for Check.
      File.WriteAllText(dir.File("nouser-Out.txt"), "3;Salbeiblätter;OBX-1;Fagron;B-1;Verfall;31.12.2027;;\n");

      var exchange = new DataExchangeLennartz { WorkingDirPath = dir.Path };
      exchange.ImportFiles();

      Assert.False(exchange.ContainsKey("short-Out.txt"));
      Assert.Null(exchange["date-Out.txt"].ExpirationDate);
      Assert.Equal("Cannot find valid expiry date.", exchange["date-Out.txt"].Check());
      Assert.Equal("Cannot find user name.", exchange["nouser-Out.txt"].Check());
    }

    [Fact]
    public void ApoIdentExchangeReadsNoFiles()
    {
      var exchange = new DataExchangeApoIdent();
      Assert.Equal(string.Empty, exchange.WorkingDirPath);
      Assert.Throws<NotSupportedException>(() => exchange.ImportFiles());
      Assert.Throws<NotSupportedException>(() => exchange.ExportFile("x.pdf"));
    }

    [Fact]
    public void ExchangeSettingsAreReadBackFromTheConfiguration()
    {
      var doc = new XmlDocument();
      doc.LoadXml("<Profile/>");
      var lennartz = DataExchange.Create(ProtocolType.Lennartz);
      lennartz.WorkingDirPath = "/srv/exchange";
      lennartz.WriteToXml(doc, doc.DocumentElement);
      // WriteToXml adds its settings as the child named by MANAGEMENT_TAG under the element passed
      // in.
      var node = doc.DocumentElement[DataExchange.MANAGEMENT_TAG];

      var read = DataExchange.ReadFromConfig(node);
      Assert.IsType<DataExchangeLennartz>(read);
      Assert.Equal("/srv/exchange", read.WorkingDirPath);

      // A whitespace-only directory falls back to the default path.
      node["WorkingDirectory"].InnerText = "  ";
      Assert.Equal(@"C:\Winclip\Austausch\Apo-Ident", DataExchange.ReadFromConfig(node).WorkingDirPath);

      // An unknown ManagementBy value gives DataExchangeApoIdent instead of an error.
      node.Attributes["ManagementBy"].Value = "Unknown";
      Assert.IsType<DataExchangeApoIdent>(DataExchange.ReadFromConfig(node));
    }
  }
}
