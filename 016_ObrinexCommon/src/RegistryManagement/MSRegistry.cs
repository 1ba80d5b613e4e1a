using System;
using System.Runtime.Versioning;
using Microsoft.Win32;

namespace Obrinex.Common.RegistryManagement
{
	/// <summary>
	/// The registry entries that the installers of the ObriNex products write below
	/// HKEY_LOCAL_MACHINE\Software\ObriNex (or its 32-bit view Software\WOW6432Node\ObriNex),
	/// one subkey per product. Windows only: elsewhere <see cref="Create"/> throws
	/// PlatformNotSupportedException.
	/// </summary>
	[SupportedOSPlatform ("windows")]
	public class MSRegistry
	{
		const string OBRINEX_PATH = @"Software\ObriNex";
		const string OBRINEX_PATH_32 = @"Software\WOW6432Node\ObriNex";

		MSRegistry ()
		{
			using RegistryKey obrinex_key = Registry.LocalMachine.OpenSubKey (OBRINEX_PATH)
			                                ?? Registry.LocalMachine.OpenSubKey (OBRINEX_PATH_32);
			ApoIdent = new HSRegistryEntry (obrinex_key, "ApoIdent");
			IdentModule = new HSRegistryEntry (obrinex_key, "IdentModule");
			QuantifierModule = new HSRegistryEntry (obrinex_key, "QuantifierModule");
		}

		/// <summary>Reads the entries as they are now.</summary>
		public static MSRegistry Create ()
		{
			if (!OperatingSystem.IsWindows ())
				throw new PlatformNotSupportedException ("The Windows registry is only available in Windows.");
			return new MSRegistry ();
		}

		public HSRegistryEntry ApoIdent { get; }

		public HSRegistryEntry IdentModule { get; }

		public HSRegistryEntry QuantifierModule { get; }
	}
}
