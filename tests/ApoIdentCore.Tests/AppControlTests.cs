using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.SectionManager.Measurement;
using Obrinex.SGS;

namespace ApoIdentCore.Tests
{
  public class AppControlTests
  {
    [Fact]
    public void DataBackupZipsTheConfiguration()
    {
      var dir = Path.Combine(Path.GetTempPath(), "apoident-core-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(dir);
      // The cache directory is pointed into the temporary folder, so anything written under the
      // XDG cache location is removed with it at the end.
      Environment.SetEnvironmentVariable("XDG_CACHE_HOME", Path.Combine(dir, "cache"));
      // The configuration directory exists, as ConfigurationPathManager makes it at start-up.
      var config = Directory.CreateDirectory(Path.Combine(dir, "config")).FullName;
      var control = new AppControl(false, config, false, DeviceList.Get(), 0, new MeasurementManagerFactory(), new RemoteManagerFactory());
      var profile = new ProfileSettings { Name = "Labor A", ArchiveDirPath = Path.Combine(dir, "archive") };
      control.ProfileManager.AllProfiles.Add(profile.Name, profile);
      control.ProfileManager.CurrentProfile = profile;
      control.SaveConfig();
      var finished = new ManualResetEventSlim();
      // The handler is attached before the backup starts, so a quick finish is not missed. The
      // event is static, so the handler stays attached after the test.
      AppControl.ZippingFinished += (s, e) => finished.Set();
      var zip = Path.Combine(dir, "backup.zip");
      control.SaveDataBackup(zip, AppControl.ExportMode.Backup, 30);
      // Zipping runs in the background. The test waits at most 30 s, then the exception it
      // recorded is checked.
      Assert.True(finished.Wait(30000));
      Assert.Null(control.DataBackupException);
      using (var archive = ZipFile.OpenRead(zip))
        Assert.Contains(archive.Entries, e => e.FullName == ".Configurations/ApoIdent.config.xml");
      Directory.Delete(dir, true);
    }
  }
}
