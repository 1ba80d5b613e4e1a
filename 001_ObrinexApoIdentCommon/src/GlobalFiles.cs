/*
 * Provides fixed file system locations: a cache folder under the platform cache directory, an
 * upgrade folder inside it, and an absolute path to the update script.
 */
using System.IO;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCommon
{
  public static class GlobalFiles
  {
    public static string ApoIdentCacheDirPath {
      get
      {
        var cache_dir = FileIO.CacheDir;
        return Path.Combine(cache_dir, "apo-ident-cache");
      }
    }

    public static string ApoIdentSoftwareUpggradeDir {
      get
      {
        // The upgrade folder is a dot-prefixed subfolder of the cache folder.
        return Path.Combine(ApoIdentCacheDirPath, ".Upgrade");
      }
    }

    public static string ApoIdentRaspianUpdateScript {
      get
      {
        return "/opt/apoident/bin/apoid-update.sh";
      }
    }
  }
}
