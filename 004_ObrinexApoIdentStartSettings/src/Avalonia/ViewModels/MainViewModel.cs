/*
 * Lets the user pick a Windows account for starting Apo-Ident, stores the choice in the ObriNex
 * key under HKEY_LOCAL_MACHINE and ends the process with an exit code. The constructor sets
 * translated labels and starts loading accounts. The account query runs on the calling thread, and
 * its result is applied on the UI thread, where the stored profile is preselected. OkSelected
 * writes the selection and exits with 0, or with 5 if the write fails; a failed account load exits
 * with 4.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace Obrinex.ApoIdentStartSettings.Avalonia.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Stored when the first list entry is chosen, and returned when no key or value exists, so a
    /// stored "Deactivated" matches no account and leaves index 0 selected.
    /// </summary>
    public const string DeactivatedMode = "Deactivated";

    [ObservableProperty]
    ObservableCollection<string> accounts = [];

    [ObservableProperty]
    int selectedAccountIndex;

    [ObservableProperty]
    string selectedAccount;

    [ObservableProperty]
    string title;

    [ObservableProperty]
    string subTitle;

    [ObservableProperty]
    string okButtonName;

    [ObservableProperty]
    string profileLabelName;

    [ObservableProperty]
    string infoMenuName;

    [ObservableProperty]
    string licenseMenuName;

    [ObservableProperty]
    string helpMenuName;

    [ObservableProperty]
    string manualMenuName;

    [ObservableProperty]
    bool isUiEnabled = true;

    [ObservableProperty]
    bool helpMenuIsVisible;

    public MainViewModel()
    {
        // If any lookup throws, the labels from that point on stay null, but account loading still
        // starts.
        try
        {
            Title = Unix.Catalog.GetString("Apo-Ident Start Settings");
            OkButtonName = Unix.Catalog.GetString("OK");
            ProfileLabelName = Unix.Catalog.GetString("Profile name:");
            SubTitle = Unix.Catalog.GetString("Please select the Windows User Profile to start Apo-Ident.");
            InfoMenuName = Unix.Catalog.GetString("_Info");
            LicenseMenuName = Unix.Catalog.GetString("License");
            HelpMenuName = Unix.Catalog.GetString("_Help");
            ManualMenuName = Unix.Catalog.GetString("Manual");
        }
        catch (Exception)
        {
        }

        // Nothing is awaited before GetAllUsers, so the account query runs synchronously inside
        // the constructor.
        _ = LoadAccountsAsync();
    }

    [RelayCommand]
    void OkSelected()
    {
        try
        {
            if (!OperatingSystem.IsWindows())
                throw new PlatformNotSupportedException("Registry/Win32 User Accounts are only available in Windows.");

            // Index 0 is the "Current user" entry, so it is stored as DeactivatedMode; index 2
            // stores that entry's "DOMAIN\name" text.
            string profileToStore = (SelectedAccountIndex == 0) ? DeactivatedMode : (SelectedAccount ?? DeactivatedMode);

            using RegistryKey obrinexKey = OpenObrinexKey(write: true)
                    ?? throw new InvalidOperationException("ObriNex Registry-Key wurde nicht gefunden.");
            obrinexKey.SetValue("QuickStepExecutionProfile", profileToStore);
        }
        catch (Exception)
        {
            // Exit code 5 means the selected profile could not be stored.
            Environment.Exit(5);
            return;
        }
        
        // Reached only when the write succeeded.
        Environment.Exit(0);
    }

    async Task LoadAccountsAsync()
    {
        List<string> allUsers = null;

        try
        {
            if (!OperatingSystem.IsWindows())
            {
                allUsers = ["Current user"];
            }
            else
            {
                allUsers = GetAllUsers();
            }
        }
        catch (Exception)
        {
        }
        
        await Dispatcher.UIThread.InvokeAsync(() =>
        {
            // Null only when the enumeration above threw.
            if (allUsers == null)
            {
                Environment.Exit(4);
                return;
            }

            Accounts = [.. allUsers];

            // Starts from the first entry and moves to the stored profile only when that profile
            // appears in the list.
            SelectedAccountIndex = 0;
            string profile = GetExecutionProfile();
            if (!string.IsNullOrWhiteSpace(profile) && allUsers.Contains(profile))
            {
                SelectedAccount = profile;
                SelectedAccountIndex = allUsers.IndexOf(profile);
            }

            IsUiEnabled = true;
        });
    }

    static List<string> GetAllUsers()
    {
        List<string> users = [];

        using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_UserAccount");
        using ManagementObjectCollection userAccounts = searcher.Get();

        // Keeps an account only when Disabled is a bool equal to false; a missing or non-bool
        // value drops it.
        foreach (ManagementObject user in userAccounts.Cast<ManagementObject>().Where(u => u["Disabled"] is bool disabled && !disabled))
        {
            var fullName = $"{user["Domain"]}\\{user["Name"]}";
            users.Add(fullName);
        }
        
        // Sorting comes before the insert so "Current user" stays at index 0, which OkSelected
        // treats as DeactivatedMode.
        users.Sort(StringComparer.OrdinalIgnoreCase);
        users.Insert(0, "Current user");

        return users;
    }

    static RegistryKey OpenObrinexKey(bool write)
    {
        if (!OperatingSystem.IsWindows())
            return null;

        RegistryKey localMachine = Registry.LocalMachine;

        // Tries the native path first, then the WOW6432Node path; returns null if neither exists.
        // The caller disposes the key.
        RegistryKey key = localMachine.OpenSubKey(@"Software\ObriNex", writable: write);
        if (key != null)
            return key;

        key = localMachine.OpenSubKey(@"Software\WOW6432Node\ObriNex", writable: write);
        return key;
    }

    static string GetExecutionProfile()
    {
        using RegistryKey obrinexKey = OpenObrinexKey(write: false);
        if (obrinexKey == null)
            return DeactivatedMode;

        string profileValue = (string)obrinexKey.GetValue("QuickStepExecutionProfile");
        // A missing value falls back to DeactivatedMode.
        return profileValue ?? DeactivatedMode;
    }

    static string GetCurrentQsVersion()
    {
        using RegistryKey obrinexKey = OpenObrinexKey(write: false);
        if (obrinexKey == null)
            return null;

        using RegistryKey currentVersionKey = obrinexKey.OpenSubKey("CurrentQSVersion");
        if (currentVersionKey == null)
            return null;

        // Yields null when the subkey or the VersionKey value is absent.
        return (string)currentVersionKey.GetValue("VersionKey");
    }
}
