/*
 * Maps the runtime's reported platform to the program's own OperatingSystem enum, treating every
 * platform other than macOS, Unix and Xbox as Windows.
 */
using System;

namespace Obrinex.ApoIdentCore.Misc
{
  public static class EnvironmentInfo
  {
    public static OperatingSystem OS
    {
      get
      {
        switch (OSVersion)
        {
          case PlatformID.MacOSX:
            return OperatingSystem.Mac;
          case PlatformID.Unix:
            return OperatingSystem.Linux;
          case PlatformID.Xbox:
            return OperatingSystem.XBox;
          default:
            return OperatingSystem.Windows;
        }
      }
    }

    public static PlatformID OSVersion => Environment.OSVersion.Platform;
  }
}
