/*
 * Keeps a hidden copy of the installed upgrader's directory at the external upgrader location and
 * reports whether that copy is outdated. Copy replaces the destination and then writes a marker
 * file. CheckForUpgrade asks for an upgrade if the marker is missing or anything throws; otherwise
 * it compares the two upgrader DLLs' assembly versions and prints the verdict between sentinel
 * tags.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Versioning;
using Obrinex.ApoIdentCommon.SoftwareUpgrader;
using Obrinex.Common.IO;


namespace SoftwareUpgrader;


[SupportedOSPlatform("windows")]
public class VersionUpgrader
{
    public void Copy()
    {
        try
        {
            Console.WriteLine("Copy newer upgrader version...");
            string sourcePath = Path.GetDirectoryName(UpgraderGlobalDefinitions.InstalledUpgraderFile);
            string destinationPath = (Path.GetDirectoryName(UpgraderGlobalDefinitions.ExternalUpgraderFile) ?? throw new Exception("Cannot determine destination dir path."));

            if (Directory.Exists(destinationPath))
            {
                // Clearing the destination first keeps files that were removed from the source out
                // of the copy.
                Directory.Delete(destinationPath, recursive: true);
            }

            FileIOHelper.CopyDirectory(sourcePath, destinationPath);
            new DirectoryInfo(destinationPath).Attributes = FileAttributes.Hidden;
            // The marker is created only after the copy succeeds, so an interrupted copy forces an
            // upgrade on the next check.
            File.Create(CopySuccessFile);
            Console.WriteLine("Copy newer upgrader version succeeded.");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Copy newer upgrader version failed: " + ex);
        }
    }


    public void CheckForUpgrade()
    {
        Console.WriteLine("Chcck older upgrader version...");
        bool must_upgrade;
        try
        {
            if (!File.Exists(CopySuccessFile))
            {
                Console.WriteLine("No valid installation found.");
                must_upgrade = true;
            }
            else
            {
                Version? oldVersion = AssemblyName.GetAssemblyName(Path.ChangeExtension(UpgraderGlobalDefinitions.ExternalUpgraderFile, "dll")).Version;
                Console.WriteLine("Old version: " + oldVersion);
                Version? newVersion = AssemblyName.GetAssemblyName(Path.ChangeExtension(UpgraderGlobalDefinitions.InstalledUpgraderFile, "dll")).Version;
                Console.WriteLine("New version: " + newVersion);
                // An equal or older installed version keeps the copy: 1.3.0 against 1.3.0 gives
                // False.
                must_upgrade = newVersion > oldVersion;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            must_upgrade = true;
        }

        // Prints, for example, "<<MUST_UPGRADE_VERSION>>True<<MUST_UPGRADE_VERSION>>".
        Console.WriteLine("{0}{1}{0}", "<<MUST_UPGRADE_VERSION>>", must_upgrade);
    }


    private string CopySuccessFile
    {
        get
        {
            // The marker sits inside the destination directory, so Copy's recursive delete removes
            // it too.
            string? dir_path = Path.GetDirectoryName(UpgraderGlobalDefinitions.ExternalUpgraderFile);
            Trace.Assert(dir_path != null, "dir_path != null");
            return Path.Combine(dir_path, "copy_success");
        }
    }
}
