/*
 * Manages the registry value that names the ApoIdent execution profile. Construction requires
 * administrator rights, then moves a legacy value from the WOW6432Node key to the current key and
 * deletes the legacy key once it is empty. GetAllUsers builds the selectable list from WMI, and
 * SetGlobalConfig writes the chosen entry to the current location.
 */
using ApoConfig = Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.Unix;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Principal;

namespace Obrinex.ApoIdentStartSettings.Services
{
    /// <summary>
    /// Windows
    /// </summary>
    public class RegistryService
    {
        /// <summary>
        /// Overwritten in the constructor by either the migrated legacy value or the value read
        /// from the current key.
        /// </summary>
        string NewProfileName { get; set; } = "Deactivated";

        public RegistryService()
        {
            CheckAdminRights();

            //Check and update profile in registry
            var old_profile_name = ApoConfig.GlobalRegistry.GetGetRegistryValue("Software/WOW6432Node/ObriNex", "QuickStepExecutionProfile", false);
            System.Console.WriteLine($"Search old profile name: {old_profile_name}");

            // The literal "No value" marks the legacy value as absent, and only then is the
            // current key read instead.
            if (MoveProfileName(old_profile_name))
            {
                NewProfileName = old_profile_name;
            }
            else
            {
                NewProfileName = ApoConfig.GlobalRegistry.GetGetRegistryValue("Software/ObriNex", "ApoIdentExecutionProfile", false);
            }

            System.Console.WriteLine($"Search new profile name: {NewProfileName}");
        }

        private void CheckAdminRights()
        {
            var windowsIdentity = WindowsIdentity.GetCurrent();
            var windowsPrincipal = new WindowsPrincipal(windowsIdentity);
            if (!windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                // Thrown before any registry read in the constructor, so nothing is read or moved
                // without admin rights.
                throw new System.AccessViolationException(Catalog.GetString("You need administration rights to execute this application. Please start the program with the needed rights."));
            }
        }


        /// <summary>
        /// GetAllUsers
        /// </summary>
        /// <returns>Returns list of windows users</returns>
        public List<string> GetAllUsers()
        {
            var query = new SelectQuery("SELECT * FROM Win32_UserAccount");
            using var searcher = new ManagementObjectSearcher(query);
            List<string> l = new List<string>();
            // Accounts whose Disabled property is true are skipped, and each kept account is
            // formatted as Domain\Name.
            foreach (ManagementObject user_info in searcher.Get().Cast<ManagementObject>().Where(u => !(bool)u["Disabled"]))
            {
                string full_user_name = $"{user_info["Domain"]}\\{user_info["Name"]}";
                l.Add(full_user_name);
            }
            l.Sort();
            // Inserted after sorting so the Deactivated entry stays at index 0, e.g. PC\bob,
            // PC\alice becomes Deactivated, PC\alice, PC\bob.
            l.Insert(0, Catalog.GetString("Deactivated"));
            return l;
        }
        


        public void SetGlobalConfig(string profile_name)
        {
            ApoConfig.GlobalRegistry.SetRegistryValue("Software/ObriNex", "ApoIdentExecutionProfile", profile_name);
        }

        bool MoveProfileName(string profile_name)
        {
            if (profile_name == "No value")
            {
                return false;
            }
            // Written to the current key before the legacy value is deleted, so a failing write
            // leaves the legacy value in place.
            ApoConfig.GlobalRegistry.SetRegistryValue("Software/ObriNex", "ApoIdentExecutionProfile", profile_name);

            var old_regKey = ApoConfig.GlobalRegistry.GetRegistryKey("Software/WOW6432Node/ObriNex", true);
            old_regKey.DeleteValue("QuickStepExecutionProfile");

            //Delete node if it is empty.
            if (old_regKey.ValueCount == 0 && old_regKey.SubKeyCount == 0)
            {
                // Path helpers split the registry path, e.g. "Software/WOW6432Node" as parent and
                // "ObriNex" as the subkey to delete.
                string ddd = Path.GetDirectoryName("Software/WOW6432Node/ObriNex");
                string remove_subkeyName = Path.GetFileName("Software/WOW6432Node/ObriNex");
                System.Console.WriteLine($"Delete {ddd} -> {remove_subkeyName}: ");


                // The parent is opened writable to remove the ObriNex key. The emptiness check
                // above keeps DeleteSubKey from meeting a key that still has subkeys.
                var None_32Key = ApoConfig.GlobalRegistry.GetRegistryKey(ddd, true);
                None_32Key.DeleteSubKey(remove_subkeyName);
            }
            return true;
        }
    }
}
