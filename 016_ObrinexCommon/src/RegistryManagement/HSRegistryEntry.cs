using System;
using System.Globalization;
using System.Runtime.Versioning;
using Microsoft.Win32;
using Obrinex.Common.I18n;

namespace Obrinex.Common.RegistryManagement
{
	/// <summary>
	/// One installed product's registry entry: the string values FullVersion, Locale,
	/// InstallDate and InstallPath of its subkey. A missing subkey or value reads as empty
	/// (version and path), NOT_AVAILABLE (locale) or DateTime.MinValue (date).
	/// </summary>
	[SupportedOSPlatform ("windows")]
	public class HSRegistryEntry
	{
		internal HSRegistryEntry (RegistryKey parent_key, string name)
		{
			using RegistryKey key = parent_key?.OpenSubKey (name);
			HasRegistryEntry = key != null;
			if (key == null)
				return;

			FullVersion = key.GetValue ("FullVersion") as string ?? string.Empty;
			InstallPath = key.GetValue ("InstallPath") as string ?? string.Empty;
			if (Enum.TryParse (key.GetValue ("Locale") as string, out CatalogLocale.LocaleType locale))
				Locale = locale;
			if (DateTime.TryParse (key.GetValue ("InstallDate") as string, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
				InstallDate = date;
		}

		public bool HasRegistryEntry { get; }

		public string FullVersion { get; } = string.Empty;

		public string InstallPath { get; } = string.Empty;

		public CatalogLocale.LocaleType Locale { get; } = CatalogLocale.LocaleType.NOT_AVAILABLE;

		public DateTime InstallDate { get; } = DateTime.MinValue;
	}
}
