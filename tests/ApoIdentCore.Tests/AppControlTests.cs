/*
 * Tests of AppControl built over a fresh temporary directory: a data backup that must hold the
 * configuration, construction failing when the remote manager factory throws, the row order of a
 * generated sample form, and a report form that the PDF text drawer refuses. Each test that needs
 * a control builds it through NewControl, which sets the cache and configuration locations first.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Obrinex.ApoIdent.ViewModels;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.Reporting.Protocol;
using Obrinex.ApoIdentCore.Remoting;
using Obrinex.ApoIdentCore.SectionManager.Measurement;
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.PdfLib;
using Obrinex.SGS;

namespace ApoIdentCore.Tests
{
  public class AppControlTests
  {
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own directory under the
    /// system temp directory.
    /// </summary>
    readonly string dir = Directory.CreateTempSubdirectory("apoident-core-tests-").FullName;

    AppControl NewControl(IRemoteManagerFactory remote_manager_factory)
    {
      // Set before AppControl is built so its cache lands inside the test directory; the variable
      // stays set for the rest of the process.
      Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Path.Combine(dir, "cache"));
      // The configuration directory exists, as ConfigurationPathManager makes it at start-up.
      var config = Directory.CreateDirectory(Path.Combine(dir, "config")).FullName;
      return new AppControl(false, config, false, DeviceList.Get(), 0, new MeasurementManagerFactory(), remote_manager_factory);
    }

    [Fact]
    public void DataBackupZipsTheConfiguration()
    {
      var control = NewControl(new RemoteManagerFactory());
      var profile = new ProfileSettings { Name = "Labor A", ArchiveDirPath = Path.Combine(dir, "archive") };
      control.ProfileManager.AllProfiles.Add(profile.Name, profile);
      control.ProfileManager.CurrentProfile = profile;
      control.SaveConfig();
      var finished = new ManualResetEventSlim();
      // The event is static, so the handler is attached before the backup starts and a quick
      // finish cannot be missed.
      AppControl.ZippingFinished += (s, e) => finished.Set();
      var zip = Path.Combine(dir, "backup.zip");
      control.SaveDataBackup(zip, AppControl.ExportMode.Backup, 30);
      // Waits at most 30 s for the zipping to end; an error during the backup shows up in
      // DataBackupException, checked next.
      Assert.True(finished.Wait(30000));
      Assert.Null(control.DataBackupException);
      using (var archive = ZipFile.OpenRead(zip))
        Assert.Contains(archive.Entries, e => e.FullName == ".Configurations/ApoIdent.config.xml");
      Directory.Delete(dir, true);
    }

    class FailingRemoteManagerFactory : IRemoteManagerFactory
    {
      public IRemoteManager Create(IdentModuleSettings ident_module_settings, QuantifierModuleSettings quantifier_module_settings, ApoIdentFileSystem file_system)
        => throw new InvalidOperationException("No analysis module client");
    }

    [Fact]
    public void WithoutItsAnalysisModuleClientNoAppControlIsBuilt()
    {
      // The factory's exception leaves the AppControl constructor unchanged, as the message check
      // shows.
      var e = Assert.Throws<InvalidOperationException>(() => NewControl(new FailingRemoteManagerFactory()));
      Assert.Equal("No analysis module client", e.Message);
    }

    [Fact]
    public void SampleFormPutsFieldsWithoutRowIntoTheFirstRow()
    {
      var control = NewControl(new RemoteManagerFactory());
      var section = new Section { Title = "Sample" };
      // Weight has Row 2 and batch Row 0; a Row 0 field counts as having no row and goes into the
      // first row, ahead of weight, as the assertion expects.
      section.Fields.Add(new Field { Id = "weight", Label = "Weight", Editor = FieldEditor.Text, Row = 2 });
      section.Fields.Add(new Field { Id = "batch", Label = "Batch", Editor = FieldEditor.Text, Row = 0 });
      var form = new Form { Title = "Cannabis sample" };
      form.Sections.Add(section);
      control.GenericSpecimenManager.Build(form);

      var rows = new GenericSampleViewModel(control).Sections.Single().Rows;
      Assert.Equal(new[] { "Batch", "Weight" }, rows.Select(row => row.Slot1.Label));
    }

    [Fact]
    public void ReportFormWithASectionWithoutFieldsIsRefused()
    {
      var form = new PrintForm();
      // The first section has only a title and no fields, the second one field; the drawer's
      // constructor must throw on this form.
      form.Sections.Add(new PrintSection { Title = new PrintField { Label = "Sample" } });
      var sample = new PrintSection();
      sample.Fields.Add(new PrintField { Id = "batch", Label = "Batch", OutputValue = "B-1" });
      form.Sections.Add(sample);
      var args = new PdfArgs { Layout = new Layout(PdfPageSizes.A4_PORTRAIT, Path.Combine(dir, "report.pdf")), ReferenceFontSize = PdfArgs.DEFAULT_FONT_SIZE };

      Assert.Throws<InvalidOperationException>(() => new PdfTextEntriesDrawer(args, form));
    }
  }
}
