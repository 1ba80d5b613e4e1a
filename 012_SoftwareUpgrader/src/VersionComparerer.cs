/*
 * Decides whether a version string read from a file is an upgrade over one read from the registry.
 * Both public methods pull a dotted triple out of each string, and the analysis-module method also
 * compares an id when the versions tie. Parse failures are swallowed, which leaves a default
 * no-upgrade Result.
 */
using System.Text.RegularExpressions;

namespace SoftwareUpgrader
{
   public static class VersionComparerer
   {
      /// <summary>
      /// Takes the first dotted triple anywhere in the text, so "v 2.10.3 build" gives 2.10.3.
      /// </summary>
      static Regex VersionRegex { get; set; } = new(@"\d+\.\d+\.\d+");
      static Regex IdRegex { get; set; } = new(@"\d{4}-\d{2}");


      /// <returns>Upgrade type, Version</returns>
      public static Result CompareApoIdentFileAndRegistry(string file, string registry)
      {
         // Its defaults, None and NO_VERSION, are returned when parsing fails or the file is not
         // newer.
         Result result = new();

         try
         {
            Version file_version = GetVersion(file);

            Version registry_version = GetVersion(registry);


            if (file_version > registry_version)
            {
               // Versions order by Major, then Minor, then Build: 2.3.0 over 2.2.5 is a Major
               // upgrade, while 2.2.7 over 2.2.5 changes only Build and is Minor.
               if (file_version.Major > registry_version.Major || file_version.Minor > registry_version.Minor)
                  result.UpgradeType = UpgradeType.Major;

               else // must be a sub upgrade
                  result.UpgradeType = UpgradeType.Minor;

               result.Version = file_version;
            }
         }
         catch (Exception)
         {
         }

         return result;
      }


      /// <returns>UpgradeTye, Version, Id</returns>
      public static Result CompareAnalysisModuleFileAndRegistry(string file, string registry)
      {
         Result result = new();

         try
         {
            Version file_version = GetVersion(file);

            Version registry_version = GetVersion(registry);


            if (file_version > registry_version)
            {
               if (file_version.Major > registry_version.Major || file_version.Minor > registry_version.Minor)
                  result.UpgradeType = UpgradeType.Major;

               else // must be a sub upgrade
                  result.UpgradeType = UpgradeType.Minor;

               result.Version = file_version;
               // A file without an id throws here after UpgradeType and Version are set, so those
               // values survive with Id left at NO_VERSION.
               result.Id = GetId(file);
            }

            else if (file_version == registry_version)
            {
               // Equal versions fall back to the ids, and a newer id counts as Minor.
               Version file_id = GetId(file);
               Version registry_id = GetId(registry);

               if (file_id > registry_id)
               {
                  result.UpgradeType = UpgradeType.Minor;

                  result.Version = file_version;
                  result.Id = file_id;
               }
            }

         }
         catch (Exception)
         {
         }

         return result;
      }


      static Version GetVersion(string value)
      {
         // When nothing matches, the Version constructor throws and the callers' catch yields the
         // default Result.
         string version_text = VersionRegex.Match(value).Value;
         return new Version(version_text);
      }


      static Version GetId(string value)
      {
         // Replacing the dash makes "1234-07" parse as Version 1234.7, and ToString pads the minor
         // back to two digits.
         string id_text = IdRegex.Match(value).Value.Replace("-", ".");
         return new Version(id_text);
      }



      public enum UpgradeType
      {
         None,
         Minor,
         Major
      }

      public class Result
      {
         public static readonly Version NO_VERSION = new(0, 0, 0);
         /// <summary>
         /// A sentinel that ToString prints as NOT_INSTALLED, which neither comparer assigns.
         /// </summary>
         public static readonly Version NOT_INSTALLED_ID = new(1999, 0);


         public UpgradeType UpgradeType { get; set; } = UpgradeType.None;
         public Version Version { get; set; } = NO_VERSION;
         public Version Id { get; set; } = NO_VERSION;



         public override string ToString()
         {
            string version_text = "NO VERSION";

            if (Id == NOT_INSTALLED_ID)
               version_text = "NOT_INSTALLED";

            else if (Version != NO_VERSION)
               version_text = Version.ToString()!;

            string id_text = "NO ID";

            if ((Id != NOT_INSTALLED_ID) && (Id != NO_VERSION))
               id_text = string.Format("{0}-{1}", Id.Major, Id.Minor.ToString("D2"));

            string buffer =
               "Result" + "\n" +
               string.Format("\t UpgradeTye: {0}\n", UpgradeType) +
               string.Format("\t Version:    {0}\n", version_text) +
               string.Format("\t Id:         {0}\n", id_text);

            return buffer;
         }


      }


   }
}
