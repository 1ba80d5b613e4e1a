/*
 * Exercises the caches each profile keeps in its archive folder: auto-completion values per
 * substance, a user-defined model class, and the older file formats they are converted from.
 * Substance builds a hierarchy of one model class and one classification around one substance.
 * ProfileWithArchive prepares a profile whose archive exists, so that saves actually write. Values
 * are set through SetAutpCompletionsInitialValues and CurrentValue and saved, then read by a
 * second profile on the same archive.
 */
using System.IO;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;

namespace ApoIdentCommon.Tests
{
  public class CacheTests
  {
    /// <summary>
    /// The substance is added to its classification and model class, and InitResolver runs after
    /// the whole hierarchy is built; a later test reads ModelClass back from the substance.
    /// </summary>
    private static IdentSubstance Substance(string id)
    {
      var model_class = new IdentModelClass { Id = "MC1", Name = "Drogen" };
      var classification = new IdentClassification { Id = "C1", Name = "Blätter", ClassificationType = default };
      var substance = new IdentSubstance { Id = id, PrimaryDefaultName = "Pfefferminzblätter", PrimaryLatinName = "Menthae piperitae folium", IsVisible = true };
      classification.Substances.Add(substance);
      model_class.Classifications.Add(classification);
      model_class.InitResolver();
      return substance;
    }

    private static ProfileSettings ProfileWithArchive(TempDir dir)
    {
      // The archive folder is created before CheckMissingArchive, so the profile sees an existing
      // archive; then its metadata folder is created.
      var profile = new ProfileSettings { Name = "Labor A", ArchiveDirPath = dir.File("archive") };
      Directory.CreateDirectory(profile.ArchiveDirPath);
      profile.CheckMissingArchive();
      profile.CreateMetadataDir();
      return profile;
    }

    [Fact]
    public void ProfileCachesAreSavedAndLoadedBack()
    {
      using var dir = new TempDir();
      var substance = Substance("S1");
      var profile = ProfileWithArchive(dir);
      // A substance is set before the values are changed, since the next test shows nothing is
      // saved without one.
      profile.SetAutpCompletionsInitialValues(substance);
      profile.BakMarking.CurrentValue = BAKMarkingState.ACCEPTABLE_AGE_USER | BAKMarkingState.IRREGULARITY;
      profile.GracePeriod.CurrentValue = new GracePeriodEntry { GracePeriodValue = "6", GracePeriodUnit = GracePeriodTypes.Months };
      profile.AdditionalTest.CurrentValue = "Dünnschichtchromatographie";
      profile.SaveCacheData();

      // A second profile on the same archive path reads what the first one saved; LoadCacheData
      // runs before the substance is set, and the values are checked after setting it.
      var reloaded = new ProfileSettings { Name = "Labor A", ArchiveDirPath = profile.ArchiveDirPath };
      reloaded.CheckMissingArchive();
      reloaded.LoadCacheData(false);
      reloaded.SetAutpCompletionsInitialValues(substance);

      Assert.Equal(BAKMarkingState.ACCEPTABLE_AGE_USER | BAKMarkingState.IRREGULARITY, reloaded.BakMarking.CurrentValue);
      // The grace period's text form is value::unit, here 6::Months.
      Assert.Equal("6::Months", reloaded.GracePeriod.CurrentValue.ToString());
      Assert.Equal("Dünnschichtchromatographie", reloaded.AdditionalTest.CurrentValue);
      // a substance without an entry starts from the given initial value
      reloaded.SetAutpCompletionsInitialValues(Substance("S2"));
      Assert.Equal(string.Empty, reloaded.AdditionalTest.CurrentValue);
    }

    [Fact]
    public void NothingIsSavedBeforeASubstanceIsSetOrWhileTheArchiveIsMissing()
    {
      using var dir = new TempDir();
      var profile = ProfileWithArchive(dir);
      // No substance has been set, so saving is expected to write no file even though the archive
      // exists.
      profile.SaveCacheData();
      Assert.False(File.Exists(profile.BakAutoCompletionFilePath));

      // This archive folder is never created, so CheckMissingArchive sees it missing, and saving
      // is expected not to create it.
      var missing = new ProfileSettings { Name = "Labor B", ArchiveDirPath = dir.File("no-archive") };
      missing.CheckMissingArchive();
      missing.SetAutpCompletionsInitialValues(Substance("S1"));
      missing.AdditionalTest.CurrentValue = "DC";
      missing.SaveCacheData();
      Assert.False(Directory.Exists(dir.File("no-archive")));
    }

    [Fact]
    public void EntriesUnderTheOldKeyAreMovedToTheSubstanceId()
    {
      using var dir = new TempDir();
      var file = dir.File("bak.xml");
      // The stored key DrogenS1 is the model class name followed by the substance id, while the
      // saved file is expected to key the entry by the substance id alone.
      File.WriteAllText(file, "<BakMarking><CompletionEntry Id=\"DrogenS1\">NONCONFORMANT, IRREGULARITY</CompletionEntry></BakMarking>");
      var bak = new BakMarking();
      bak.LoadAutoCompletion(file, false);

      // Setting the initial value finds the entry under the old key; of the two stored flags, the
      // test expects only NONCONFORMANT as the current value.
      bak.SetInitialValue(Substance("S1"), BAKMarkingState.NONE);
      Assert.Equal(BAKMarkingState.NONCONFORMANT, bak.CurrentValue);

      // Saving writes the entry under S1 and drops the old key.
      bak.SaveAutoCompletion(file);
      var text = File.ReadAllText(file);
      Assert.Contains("Id=\"S1\"", text);
      Assert.DoesNotContain("DrogenS1", text);
    }

    [Fact]
    public void GracePeriodTextNeedsAKnownUnit()
    {
      // The text must be value::unit with a known unit: ::None gives an empty value, while text
      // without the separator or with an unknown unit throws.
      Assert.Equal(GracePeriodTypes.Weeks, new GracePeriodEntry("2::Weeks").GracePeriodUnit);
      Assert.Equal(string.Empty, new GracePeriodEntry("::None").GracePeriodValue);
      Assert.ThrowsAny<System.Exception>(() => new GracePeriodEntry("2 weeks"));
      Assert.ThrowsAny<System.Exception>(() => new GracePeriodEntry("2::Fortnights"));
    }

    [Fact]
    public void UserDefinedModelClassIsSavedAndLoadedBack()
    {
      using var dir = new TempDir();
      var profile = ProfileWithArchive(dir);
      var model_class = Substance("U1").ModelClass;
      // Marks the class as user-defined, the kind ModelExtension stores in the profile's extension
      // file.
      model_class.DatabaseInfo = IdentModelClass.GetUserDefinedDatabaseInfo();

      // Add is expected to write the file at once, without a separate cache save.
      profile.ModelExtension.Add(model_class, profile.ModelClassExtensionFilePath);
      Assert.True(File.Exists(profile.ModelClassExtensionFilePath));

      var reloaded = new ProfileSettings { Name = "Labor A", ArchiveDirPath = profile.ArchiveDirPath };
      reloaded.CheckMissingArchive();
      reloaded.LoadCacheData(false);
      // Loading the cache also loads the extension, so the profile reports substances, including
      // visible ones.
      Assert.True(reloaded.HasSubstances);
      Assert.True(reloaded.HasVisibleSubstances);
      var substance = Assert.Single(Assert.Single(reloaded.ModelExtension.ModelClass.Classifications).Substances);
      Assert.Equal("U1", substance.Id);
      Assert.Equal("Menthae piperitae folium", substance.PrimaryLatinName);
    }

    [Fact]
    public void LegacyModelExtensionFileIsConvertedAndUnreadableOneGivesAnEmptyExtension()
    {
      using var dir = new TempDir();
      var file = dir.File("user_defined_substances.xml");
      // A model class in an older XML layout with one element per field; ClassificationType is
      // written as the name of the enum's default value.
      File.WriteAllText(file,
        "<IdentModelClass><Name>Eigene</Name><Classifications><IdentClassification><Id>C9</Id><Name>Salben</Name>" +
        "<ClassificationType>" + default(ClassificationType) + "</ClassificationType><Substances><IdentSubstance><Id>L1</Id>" +
        "<PrimaryDefaultName>Wollwachs</PrimaryDefaultName><PrimaryLatinName>Adeps lanae</PrimaryLatinName>" +
        "<IsVisible>true</IsVisible><OtherDefaultNames/><OtherLatinNames/><BAKMarking>NONE</BAKMarking>" +
        "</IdentSubstance></Substances></IdentClassification></Classifications></IdentModelClass>");

      // Reading the legacy file rewrites it in the current format, which the second construction
      // reads back.
      var extension = new ModelExtension(file);
      var substance = Assert.Single(Assert.Single(extension.ModelClass.Classifications).Substances);
      Assert.Equal("Adeps lanae", substance.PrimaryLatinName);
      // rewritten in the current format
      Assert.Single(Assert.Single(new ModelExtension(file).ModelClass.Classifications).Substances);

      // A file with no classifications is expected to give an empty list rather than throw.
      File.WriteAllText(file, "<IdentModelClass><Classifications/></IdentModelClass>");
      Assert.Empty(new ModelExtension(file).ModelClass.Classifications);
    }
  }
}
