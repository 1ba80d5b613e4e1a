/*
 * Tests saving and loading the whole configuration file. A profile and the module, printer and
 * data-exchange settings are written with WriteSafe, which also leaves a backup, then read back by
 * a new Configurations on the same path. TamperAddressHash alters each profile's encoded address
 * block, to check that its checksum is verified and that a failed check resets only the address
 * fields. Another test corrupts the main file and expects the saved profile to be recovered.
 */
using System.IO;
using System.Xml;
using Obrinex.ApoIdentCommon;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;

namespace ApoIdentCommon.Tests
{
  public class ConfigurationTests
  {
    private static ProfileSettings DemoProfile(string archive) => ProfileTests.NewProfile(ProfileSettings.DEFAULT_NAME, archive);

    [Fact]
    public void NewConfigurationWithDemoProfileIsSavedAndLoadedBack()
    {
      using var dir = new TempDir();
      var file = dir.File("ApoIdent.config.xml");

      // No file exists yet, so FoundData is false and the setup below starts from empty.
      var config = new Configurations(file);
      Assert.False(config.FoundData);
      var demo = DemoProfile(dir.File("archive"));
      demo.ReportCountry = ReportCountryType.Usa;
      demo.ExchangeData = DataExchange.Create(ProtocolType.Lennartz);
      demo.ExchangeData.WorkingDirPath = dir.File("exchange");
      config.ProfileManager.CurrentProfile = demo;
      config.ProfileManager.AllProfiles.Add(demo.Name, demo);
      config.IdentModuleSettings.ModuleLocation = RemoteModuleLocationTypes.Custom;
      config.IdentModuleSettings.Url = "127.0.0.1";
      config.IdentModuleSettings.TcpPort = 8293;
      config.LabelPrinterSettings.Orientation = PrinterOrientation.Degree_90;
      // The changes made above count as pending until they are written.
      Assert.True(config.HasPendingData);

      // WriteSafe clears the pending flag and leaves a copy named with _backup beside the file.
      config.WriteSafe(file);
      Assert.False(config.HasPendingData);
      Assert.True(File.Exists(dir.File("ApoIdent.config_backup.xml")));

      var loaded = new Configurations(file);
      Assert.True(loaded.FoundData);
      Assert.False(loaded.HasPendingData);
      // The test expects the demo version flag for a configuration whose only profile has the
      // default name.
      Assert.True(loaded.ProfileManager.IsDemoVersion);
      var profile = loaded.ProfileManager.CurrentProfile;
      Assert.Equal(ProfileSettings.DEFAULT_NAME, profile.Name);
      Assert.Equal(ProfileSettings.DEFAULT_CUSTOMER_NUMBER, profile.CustomerNumber);
      Assert.Equal(ProfileSettings.DEFAULT_COMPANY, profile.Company);
      Assert.Equal(dir.File("archive"), profile.ArchiveDirPath);
      Assert.Equal(ReportCountryType.Usa, profile.ReportCountry);
      Assert.Equal(ProtocolType.Lennartz, profile.ExchangeData.ProtocolType);
      Assert.Equal(dir.File("exchange"), profile.ExchangeData.WorkingDirPath);
      // The URL and TCP port set earlier are read back as RemoteAddress and RemotePort.
      Assert.Equal("127.0.0.1", loaded.IdentModuleSettings.RemoteAddress);
      Assert.Equal(8293, loaded.IdentModuleSettings.RemotePort);
      Assert.Equal(PrinterOrientation.Degree_90, loaded.LabelPrinterSettings.Orientation);
    }

    [Fact]
    public void AddressBlockWhoseChecksumWasAlteredIsRefusedAndTheProfileGetsTheDemoAddress()
    {
      using var dir = new TempDir();
      var file = dir.File("ApoIdent.config.xml");
      var config = new Configurations(file);
      var profile = DemoProfile(dir.File("archive"));
      profile.Name = "Pharmacy";
      profile.CustomerNumber = "12345";
      profile.Company = "Some Pharmacy";
      config.ProfileManager.CurrentProfile = profile;
      config.ProfileManager.AllProfiles.Add(profile.Name, profile);
      config.WriteSafe(file);

      // After the change, decoding the block on its own throws InvalidDataException.
      TamperAddressHash(file);
      var doc = new XmlDocument();
      doc.Load(file);
      Assert.Throws<InvalidDataException>(() => Base64AddressData.Decode(doc.SelectSingleNode("//Base64AddressData").InnerText));

      // Loading does not fail: the profile keeps its name and archive, but its customer number,
      // company and street fall back to the defaults.
      var loaded = new Configurations(file);
      var read = loaded.ProfileManager.AllProfiles["Pharmacy"];
      Assert.Equal(ProfileSettings.DEFAULT_CUSTOMER_NUMBER, read.CustomerNumber);
      Assert.Equal(ProfileSettings.DEFAULT_COMPANY, read.Company);
      Assert.Equal(ProfileSettings.DEFAULT_STREET, read.Street);
      // The rest of the profile is still read.
      Assert.Equal(dir.File("archive"), read.ArchiveDirPath);
    }

    [Fact]
    public void UnreadableConfigurationFallsBackToItsBackup()
    {
      using var dir = new TempDir();
      var file = dir.File("ApoIdent.config.xml");
      var config = new Configurations(file);
      var profile = DemoProfile(dir.File("archive"));
      config.ProfileManager.CurrentProfile = profile;
      config.ProfileManager.AllProfiles.Add(profile.Name, profile);
      config.WriteSafe(file);

      // Truncated XML makes the main file unreadable; the profile written earlier is still
      // expected, read from the backup WriteSafe left.
      File.WriteAllText(file, "<ApoIdentConfig><Profiles");

      var loaded = new Configurations(file);
      Assert.Equal(ProfileSettings.DEFAULT_NAME, loaded.ProfileManager.CurrentProfile.Name);
    }

    /// <summary>
    /// Changes one hex digit of the checksum that ends the decoded address block of every profile.
    /// </summary>
    internal static void TamperAddressHash(string file)
    {
      var doc = new XmlDocument();
      doc.Load(file);
      foreach (XmlNode node in doc.SelectNodes("//Base64AddressData"))
      {
        var text = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(node.InnerText));
        // Replaces the last decoded character with 1 if it is 0 and with 0 otherwise, so it always
        // changes, then encodes the text again.
        var last = text[^1] == '0' ? '1' : '0';
        text = text[..^1] + last;
        node.InnerText = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
      }
      doc.Save(file);
    }
  }
}
