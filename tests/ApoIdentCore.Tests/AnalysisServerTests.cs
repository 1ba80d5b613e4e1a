/*
 * Runs the core against a local analysis server process. Connect builds an AppControl over the
 * simulated device, whose spectrum comes from the given file, then points both modules at the
 * server. It waits until both modules are available and the substance catalogue is filled. Measure
 * then selects a substance and starts measuring cycles until an identification result exists.
 * Manager and LoadIdentModelClass drive a RemoteManager directly instead. Each test instance
 * starts its own server process and temporary directory, and WaitFor asserts each awaited
 * condition after polling it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.Identification.Result;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.Remoting;
using Obrinex.ApoIdentCore.SectionManager.Measurement;
using Obrinex.SGS;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.IO;

namespace ApoIdentCore.Tests
{
  /// <summary>
  /// ApoIdent's core against the analysis servers' stand-in: connect, identify and quantify a
  /// spectrum of the simulated Finder, as the program does.
  /// </summary>
  public sealed partial class AnalysisServerTests : IDisposable
  {
    /// <summary>
    /// Reference spectra next to the test binaries, one CSV file per substance.
    /// </summary>
    static readonly string REFERENCES = Path.Combine(AppContext.BaseDirectory, "data", "ident", "references");

    readonly AnalysisServerProcess server = new AnalysisServerProcess();
    readonly string dir = Directory.CreateTempSubdirectory("apoident-server-tests-").FullName;

    [Fact]
    public void ConnectLoadsBothModulesAndConnectingAgainWorksAsWell()
    {
      var control = Connect(Path.Combine(REFERENCES, "SUB_001.csv"));
      var names = control.SubstanceManager.SubstancesCatalog.AutoCompletionEntries.Select(e => e.SubstanceName).ToList();
      Assert.Contains("Lactose monohydrate", names);
      Assert.Contains("Cannabis flower", names);

      control.Reconnect();
      // The pause comes before the wait so that the wait doesn't pass on the state left over from
      // before Reconnect.
      Thread.Sleep(500);
      WaitFor(() => !control.GlobalStates.Busy && control.GlobalStates.IsIdentModuleAvailable && control.GlobalStates.IsQuantifierModuleAvailable);
      Assert.Contains("Paracetamol", control.SubstanceManager.SubstancesCatalog.AutoCompletionEntries.Select(e => e.SubstanceName));
    }

    [Fact]
    public void MeasuringTheSelectedSubstanceMatchesAndAnotherOneDoesNot()
    {
      var control = Connect(Path.Combine(REFERENCES, "SUB_001.csv"));
      var result = Measure(control, "Lactose monohydrate");
      // SUB_001's spectrum with its own substance selected: a true positive, a rating above 0.99
      // and itself as the best match.
      Assert.True(result.TruePositive);
      Assert.True(result.Rating > 0.99);
      Assert.Equal("SUB_001", result.PcaMatches[0].SampleId);
      Assert.Equal(result.SpectrumBackProjection.X, result.MatchBackProjection.X);

      // SUB_002's spectrum with the same selection: SUB_002 is the best match and the rating stays
      // below the minimum.
      result = Measure(Connect(Path.Combine(REFERENCES, "SUB_002.csv")), "Lactose monohydrate");
      Assert.False(result.TruePositive);
      Assert.False(result.ClassificationMatch);
      Assert.True(result.Rating < result.MinRating);
      Assert.Equal("SUB_002", result.PcaMatches[0].SampleId);
      Assert.Equal("SUB_002", result.MatchId);
    }

    [Fact]
    public void QuantifyingAHighThcSpectrumGivesItsContentsAndTheThcType()
    {
      // Bands of 20 nm: 0.75 high at 1700 nm (THC), 0.025 at 1410 nm (CBD); the models give 20 %
      // per unit of band height.
      var spectrum = Path.Combine(dir, "cannabis.csv");
      // 451 points from 1000 to 1900 nm in steps of 2 nm.
      var x = Enumerable.Range(0, 451).Select(i => 1000.0 + 2 * i).ToArray();
      // A sloped baseline plus the two bands, so the expected contents are 0.75 × 20 = 15 % THC
      // and 0.025 × 20 = 0.5 % CBD.
      var y = x.Select(v => 0.3 + 0.0001 * (v - 1000) + 0.75 * Band(v, 1700) + 0.025 * Band(v, 1410));
      CSV.Write(new Spectrum(new DataSet(x, y)), spectrum);
      var control = Connect(spectrum);

      control.SelectNewSubstance("Cannabis flower", false);
      // Waits until the selection has reached the catalogue before analysing.
      WaitFor(() => control.SubstanceManager.SubstancesCatalog.Substance?.Id == "PLSA_001");
      var result = control.SubstanceManager.Analyse(Obrinex.AnalysisModule.AnalysisType.Quantification, CSV.Read(spectrum));
      var contents = ((Obrinex.AnalysisModule.PlsnStructure.PlsnResultSet)result).SingleResults.ToDictionary(r => r.ModelName, r => r.ContentInPercent);
      Assert.Equal(15.0, contents["THC"], 1);
      Assert.Equal(0.5, contents["CBD"], 1);
      var application = control.SubstanceManager.SubstancesCatalog.ModelClass.PlsnApplication;
      // With much THC and little CBD, the application classifies the result set as the THC type.
      Assert.Equal("THC type", application.Classify((Obrinex.AnalysisModule.PlsnStructure.PlsnResultSet)result).Name);
    }

    [Fact]
    public void ClassifyingWithoutAValidSetIsRefusedAndTheLogListsTheRequests()
    {
      var manager = Manager();
      var spectrum = CSV.Read(Path.Combine(REFERENCES, "SUB_003.csv"));
      // With no substance selected, Classify throws with this message.
      var error = Assert.ThrowsAny<Exception>(() => manager.Classify(spectrum));
      Assert.Contains("No substance is selected", error.Message);

      // A model class id the server doesn't know: the log below shows the set update as OK, but
      // Classify still fails.
      var model_class = new IdentModelClass { Id = "unknown", DatabaseInfo = IdentModelClass.GetUserDefinedDatabaseInfo() };
      manager.UpdateAuthentificationSet(model_class, "SUB_003");
      Assert.ThrowsAny<Exception>(() => manager.Classify(spectrum));

      // The identification log, a single file, records each request with its outcome.
      var log = Encoding.UTF8.GetString(manager.GetLogFiles(Obrinex.AnalysisModule.AnalysisType.Identification).Values.Single());
      Assert.Contains("Classify Identification: ERROR", log);
      Assert.Contains("UpdateAuthentificationSet Identification: OK", log);
    }

    [Fact]
    public void RatingIsTheSelectedSubstancesSimilarityWhateverTheBestMatch()
    {
      var manager = Manager();
      var model_class = LoadIdentModelClass(manager);
      // Ascorbic acid measured, Paracetamol selected: Ascorbic acid ranks first, Paracetamol's
      // own correlation is the rating.
      manager.UpdateAuthentificationSet(model_class, "SUB_002");
      var result = manager.Classify(CSV.Read(Path.Combine(REFERENCES, "SUB_003.csv")));
      Assert.Equal("SUB_003", result.PcaMatches[0].SampleId);
      var paracetamol = result.PcaMatches.Single(m => m.SampleId == "SUB_002");
      // Math.Max floors the rating at 0, so a negative correlation would give 0. MatchRating is
      // 1.0 because SUB_003's spectrum is its own reference.
      Assert.Equal(Math.Max(0, paracetamol.Correlation), result.Rating, 6);
      Assert.Equal(1.0, result.MatchRating, 6);
      // PcaMatches must come ordered by correlation, highest first.
      Assert.Equal(result.PcaMatches.OrderByDescending(m => m.Correlation).Select(m => m.SampleId), result.PcaMatches.Select(m => m.SampleId));
    }

    /// <summary>
    /// A RemoteManager aimed at the server, without AppControl or a device.
    /// </summary>
    RemoteManager Manager()
    {
      var ident = new IdentModuleSettings();
      var quantifier = new QuantifierModuleSettings();
      server.Point(ident, server.IdentPort);
      server.Point(quantifier, server.QuantifierPort);
      return new RemoteManager(ident, quantifier, null);
    }

    static IdentModelClass LoadIdentModelClass(RemoteManager manager)
    {
      IdentModelClass model_class = null;
      // Keeps the model class from the first progress event; ??= ignores later ones.
      manager.LoadingProgressed += (s, e) => model_class ??= (IdentModelClass)((Obrinex.AnalysisModule.Remoting.ModuleConnector)s).CurrentModelClass;
      manager.LoadModelData(Obrinex.AnalysisModule.AnalysisType.Identification);
      return model_class;
    }

    AppControl Connect(string spectrum)
    {
      // ApoIdent takes its version from the program started; here that is the test host, so the
      // test assembly, built with the same version as the stand-in, stands for the program.
      Assembly.SetEntryAssembly(typeof(AnalysisServerTests).Assembly);
      // The simulated device reads its spectrum from this path at Init, so it is set first.
      Environment.SetEnvironmentVariable("APOIDENT_FINDER_SPECTRUM", spectrum);
      // Keeps cached data inside this test's directory.
      Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Path.Combine(dir, "cache"));
      // One configuration directory per spectrum file, so a test that connects with two spectra
      // doesn't share settings between them.
      var config = Directory.CreateDirectory(Path.Combine(dir, "config-" + Path.GetFileNameWithoutExtension(spectrum))).FullName;
      DeviceList.Init(false);
      var control = new AppControl(false, config, false, DeviceList.Get(), 0, new MeasurementManagerFactory(), new RemoteManagerFactory());
      // The current profile is set before the first connection, with its archive under the test
      // directory.
      var profile = new ProfileSettings { Name = "Labor A", ArchiveDirPath = Path.Combine(dir, "archive") };
      control.ProfileManager.AllProfiles.Add(profile.Name, profile);
      control.ProfileManager.CurrentProfile = profile;
      server.Point(control.IdentModuleSettings, server.IdentPort);
      server.Point(control.QuantifierModuleSettings, server.QuantifierPort);
      control.RunFirstConnection();
      // First both modules and catalogue entries, then an idle state after loading.
      WaitFor(() => control.GlobalStates.IsIdentModuleAvailable && control.GlobalStates.IsQuantifierModuleAvailable && control.SubstanceManager.SubstancesCatalog.AutoCompletionEntries.Count > 0);
      WaitFor(() => !control.GlobalStates.Busy);
      return control;
    }

    /// <summary>
    /// Selects the substance and presses the Finder's start until a result is there (black and
    /// white reference first).
    /// </summary>
    static ApoIdentResultSet Measure(AppControl control, string substance)
    {
      control.SelectNewSubstance(substance, false);
      // The measuring part takes the selection after the catalogue; a start before is ignored.
      WaitFor(() => control.SubstanceManager.SubstancesCatalog.Substance?.PrimaryDefaultName == substance && control.MeasurementManager.IsNirMeasurable);
      // Discarding the earlier result lets the loop stop only on a result of this measurement.
      control.ResultManager.DiscardResult();
      // At most three cycles of start, pause and wait for idle; if none gives a result, null is
      // returned.
      for (int i = 0; i < 3 && control.ResultManager.IdentificationResult == null; i++)
      {
        control.StartMeasuringCycleByGuiButton(true);
        Thread.Sleep(500);
        WaitFor(() => !control.GlobalStates.Busy);
      }
      return control.ResultManager.IdentificationResult;
    }

    /// <summary>
    /// Gaussian of height 1 and width 20 nm: 20 nm off centre it gives exp(-0.5) ≈ 0.61.
    /// </summary>
    static double Band(double x, double centre) => Math.Exp(-0.5 * Math.Pow((x - centre) / 20, 2));

    static void WaitFor(Func<bool> condition)
    {
      // Polls every 100 ms for up to 600 tries, about a minute, then asserts once more so that a
      // timeout fails the test.
      for (int i = 0; i < 600 && !condition(); i++)
        Thread.Sleep(100);
      Assert.True(condition());
    }

    public void Dispose()
    {
      server.Dispose();
    }
  }
}
