/*
 * Tests profile handling. Edits to AllProfiles, NewProfileName and IsDemoVersion are made between
 * StashAll and UnstashAll. The test then checks that UnstashAll raised ProfilesChanged from the
 * manager and chose the current profile, and that WriteSafe keeps the result for a freshly loaded
 * configuration. Smaller tests cover an unknown profile name on Unstash, an address block without
 * a checksum line and an old profile element without an address block.
 */
using System;
using System.Xml;
using Obrinex.ApoIdentCommon;
using Obrinex.ApoIdentCommon.ApoConfig;

namespace ApoIdentCommon.Tests
{
  public class ProfileTests
  {
    /// <summary>
    /// Fills the address fields with the defaults; the name is passed in because AllProfiles is
    /// keyed by it.
    /// </summary>
    internal static ProfileSettings NewProfile(string name, string archive) => new ProfileSettings
    {
      Name = name,
      CustomerNumber = ProfileSettings.DEFAULT_CUSTOMER_NUMBER,
      Company = ProfileSettings.DEFAULT_COMPANY,
      Street = ProfileSettings.DEFAULT_STREET,
      Town = ProfileSettings.DEFAULT_TOWN,
      ArchiveDirPath = archive,
      // As UserConfigViewModel sets it from the licence data; without it each save stamps the time
      // anew, so HasPendingData could turn true again when a second passes.
      Base64ConversionTimestamp = new DateTime(2026, 1, 1),
    };

    [Fact]
    public void ProfilesAreAddedRenamedAndRemoved()
    {
      using var dir = new TempDir();
      var file = dir.File("ApoIdent.config.xml");
      var config = new Configurations(file);
      var manager = config.ProfileManager;
      var demo = NewProfile(ProfileSettings.DEFAULT_NAME, dir.File("demo"));
      manager.CurrentProfile = demo;
      manager.AllProfiles.Add(demo.Name, demo);
      // Captures the sender so the test can check that the manager raises ProfilesChanged.
      object changed_sender = null;
      config.ProfilesChanged += (sender, e) => changed_sender = sender;

      // add, as the preferences dialog does: the demo profile goes away with the first own one
      config.StashAll();
      // Leaving demo mode and clearing the list drops the demo profile. NewProfileName picks which
      // new profile becomes current after UnstashAll.
      manager.IsDemoVersion = false;
      manager.AllProfiles.Clear();
      var first = NewProfile("Labor A", dir.File("a"));
      manager.AllProfiles.Add(first.Name, first);
      manager.AllProfiles.Add("Labor B", NewProfile("Labor B", dir.File("b")));
      manager.NewProfileName = "Labor B";
      config.UnstashAll();
      Assert.Same(manager, changed_sender);
      Assert.Equal("Labor B", manager.CurrentProfile.Name);

      // rename the current profile
      config.StashAll();
      var current = manager.CurrentProfile;
      // AllProfiles is keyed by name, so a rename removes the entry, renames the profile and adds
      // it back under the new key.
      manager.AllProfiles.Remove(current.Name);
      current.Name = "Labor C";
      manager.AllProfiles.Add(current.Name, current);
      manager.NewProfileName = "Labor C";
      config.UnstashAll();
      Assert.True(manager.CurrentProfile.HasChanges);

      // remove it again
      config.StashAll();
      // No NewProfileName is set, so after the current profile is removed the remaining one
      // becomes current.
      manager.AllProfiles.Remove(manager.CurrentProfile.Name);
      config.UnstashAll();
      Assert.Equal("Labor A", manager.CurrentProfile.Name);

      // The reloaded file must keep the non-demo state, the single profile and its archive path.
      config.WriteSafe(file);
      var loaded = new Configurations(file).ProfileManager;
      Assert.False(loaded.IsDemoVersion);
      Assert.Equal(new[] { "Labor A" }, loaded.AllProfiles.Keys);
      Assert.Equal(dir.File("a"), loaded.CurrentProfile.ArchiveDirPath);
    }

    [Fact]
    public void SelectingAProfileNameThatDoesNotExistThrows()
    {
      var manager = new ProfileManager();
      manager.AllProfiles.Add("Labor A", NewProfile("Labor A", "a"));
      manager.Stash();
      manager.NewProfileName = "Labor X";
      // Assert.Throws needs exactly Exception, not a subtype.
      Assert.Throws<Exception>(() => manager.Unstash());
    }

    [Fact]
    public void AddressBlockWithoutChecksumLineIsRefused()
    {
      // Base64 of text without a line break, so Decode finds no checksum line and throws
      // ArgumentOutOfRangeException or a subtype of it.
      var block = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("no newline at all"));
      Assert.ThrowsAny<ArgumentOutOfRangeException>(() => Base64AddressData.Decode(block));
    }

    [Fact]
    public void ProfileWithoutAddressBlockStopsReadingUnlessConversionIsOn()
    {
      var doc = new XmlDocument();
      doc.LoadXml("<Profile Name=\"Old\"><Company>Old Pharmacy</Company><Archive>/data</Archive></Profile>");
      // Reading stops after Name, so Company and ArchiveDirPath stay empty even though the XML has
      // them.
      var read = new ProfileSettings(doc.DocumentElement);
      Assert.Equal("Old", read.Name);
      Assert.Equal(string.Empty, read.Company);
      Assert.Equal(string.Empty, read.ArchiveDirPath);
    }
  }
}
