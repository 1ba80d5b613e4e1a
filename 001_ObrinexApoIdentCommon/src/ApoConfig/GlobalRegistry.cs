/*
 * Static helpers that read and write string values under HKEY_LOCAL_MACHINE, addressing keys by a
 * path whose segments are separated by '/' or '\'. GetRegistryKey walks the path one segment at a
 * time and GetGetRegistryValue reads through it. SetRegistryValue walks the same kind of path but
 * creates any missing segment.
 */
using System;
using Microsoft.Win32;
using System.Runtime.Versioning;

namespace Obrinex.ApoIdentCommon.ApoConfig
{
    /// <summary>
    /// Wrapper for read and write global registry settings
    /// </summary>
	public class GlobalRegistry
    {
        #region constants

        public const string WIN32_KEY = "QuickStepExecutionProfile";
        public const string WIN64_KEY = "ApoIdentExecutionProfile";
        public const string WIN32_PATH = @"Software/WOW6432Node/ObriNex";
        public const string WIN64_PATH = @"Software/ObriNex";
        public const string DEACTIVATED_MODE = @"Deactivated";
        public const string NO_VALUE = "No value";

        #endregion

        #region public methods

        [SupportedOSPlatform("windows")]
        public static string GetGetRegistryValue(string path, string key, bool write)
        {
            RegistryKey subkey = GetRegistryKey(path, write);
            if (subkey == null)
            {
                return NO_VALUE;
            }
            else
            {
                // The cast throws InvalidCastException if the value exists with a non-string
                // registry type.
                string value = (string)subkey.GetValue(key);
                Console.WriteLine("Get registry value subkey={0}. key={1}, value={2}", subkey.Name, key, value);
                if (string.IsNullOrEmpty(value) == true)
                {
                    return NO_VALUE;
                }
                else
                {
                    return value;
                }
            }
        }

        [SupportedOSPlatform("windows")]
        public static RegistryKey GetRegistryKey(string path, bool write)
        {
            Console.WriteLine("Get registry key: " + path);
            // For example "Software/ObriNex" opens Software and then ObriNex below it. The first
            // missing segment ends the walk with null.
            var split = path.Split('/', '\\');

            RegistryKey subkey = Registry.LocalMachine;

            foreach (var section in split)
            {
                subkey = subkey.OpenSubKey(section, write);
                if (subkey == null)
                {
                    Console.WriteLine("Get registry key abort search by: " + section);
                    return null;
                }
                else
                {
                    Console.WriteLine("Get registry key continue search by: " + section);
                }
            }

            return subkey;
        }

        [SupportedOSPlatform("windows")]
        public static void SetRegistryValue(string path, string key, string value)
        {
            var split = path.Split('/', '\\');

            RegistryKey subkey = Registry.LocalMachine;

            foreach (var section in split)
            {
                // Each segment is opened writable so that the key finally used for SetValue can be
                // written. Missing segments are created, so the whole path exists afterwards.
                RegistryKey test = subkey.OpenSubKey(section, true);
                if (test == null)
                {
                    Console.WriteLine("Set registry value create subkey: " + section);
                    subkey = subkey.CreateSubKey(section);
                }
                else
                {
                    Console.WriteLine("Set registry value found subkey: " + section);
                    subkey = test;
                }
            }

            Console.WriteLine("Set registry value set value: " + value);
            subkey.SetValue(key, value);
        }

        #endregion
    }
}
