using System;
using System.IO;

// The tests share process-wide state (environment variables, ProfileSettings.AutoConvertToBase64).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApoIdentCommon.Tests
{
  /// <summary>
  /// A fresh directory under the system temp directory, deleted on dispose.
  /// </summary>
  public sealed class TempDir : IDisposable
  {
    public TempDir()
    {
      Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "apoident-common-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(Path);
    }

    public string Path { get; }

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose()
    {
      try { Directory.Delete(Path, true); } catch (IOException) { }
    }
  }
}
