/*
 * Maps an installation project and the locale fixed at construction to a download link. The
 * constructor checks IsTestMode once and fills three per-project dictionaries from either the
 * production or the test table, which GetLink then only reads. Each table gives every locale a
 * "NO_LINK" placeholder and then overwrites those with a real address, so callers must treat
 * "NO_LINK" as no download.
 */
using System;
using System.Collections.Generic;
using Obrinex.ApoIdentCommon.SoftwareUpgrader;
using Obrinex.Common.I18n;
using LocaleType = Obrinex.Common.I18n.CatalogLocale.LocaleType;

namespace SoftwareUpgrader
{
	public class LinkManager
	{
		private Dictionary<LocaleType, string> ApoIdentLinks { get; set; }
		private Dictionary<LocaleType, string> IdentModuleLinks { get; set; }
		private Dictionary<LocaleType, string> QuantifierModuleLinks { get; set; }
		/// <summary>
		/// Set once in the constructor and used as the key for every GetLink lookup.
		/// </summary>
		private LocaleType CurrentLocale { get; set; }

		public LinkManager(LocaleType locale)
		{
			CurrentLocale = locale;

			// The environment is read only here, so changing the variable later does not switch an
			// existing instance.
			if (IsTestMode)
			{
				InitTestLinks();
				return;
			}
			InitLinks();
		}

		public string GetLink(InstallationProjectType project)
		{
			// Project values outside the three cases below yield this empty string.
			string ret = string.Empty;

			switch (project)
			{
				case InstallationProjectType.NextStepApoIdent:
					// Throws KeyNotFoundException when CurrentLocale is NOT_AVAILABLE, since
					// neither init method adds that key.
					ret = ApoIdentLinks[CurrentLocale];
					break;
				case InstallationProjectType.IdentModule:
					ret = IdentModuleLinks[CurrentLocale];
					break;
				case InstallationProjectType.QuantifierModule:
					ret = QuantifierModuleLinks[CurrentLocale];
					break;
			}

			Console.WriteLine("Link manager: {0} -> {1}: {2}", project, CurrentLocale, ret);
			return ret;
		}

		private void InitLinks()
		{
			IdentModuleLinks = new Dictionary<LocaleType, string>();
			ApoIdentLinks = new Dictionary<LocaleType, string>();
			QuantifierModuleLinks = new Dictionary<LocaleType, string>();

			// Seeding every locale first lets the later indexer assignments overwrite rather than
			// Add. It also makes a locale without a real link, such as EnglishUS for
			// QuantifierModule, return "NO_LINK" instead of throwing.
			foreach (LocaleType value in Enum.GetValues(typeof(LocaleType)))
			{
				if (value == LocaleType.NOT_AVAILABLE)
				{
					continue;
				}
				ApoIdentLinks.Add(value, "NO_LINK");
				IdentModuleLinks.Add(value, "NO_LINK");
				QuantifierModuleLinks.Add(value, "NO_LINK");
			}

			ApoIdentLinks[LocaleType.DE_DE] = "https://downloads.example/software/apo-ident/nextstep_apoident_de.php";
			IdentModuleLinks[LocaleType.DE_DE] = "https://download-link.example/uwzoqy1j-8b1we807-xfqj1eva-h86";
			QuantifierModuleLinks[LocaleType.DE_DE] = "https://downloads.example/software/apo-ident/quantifiermodul.php";

			ApoIdentLinks[LocaleType.EnglishUS] = "https://downloads.example/software/apo-ident/nextstep_apoident_en.php";
			IdentModuleLinks[LocaleType.EnglishUS] = "https://downloads.example/software/apo-ident/identmodule_en.php";

			ApoIdentLinks[LocaleType.PT_BR] = "https://downloads.example/software/apo-ident/nextstep_apoident_br.php";
			IdentModuleLinks[LocaleType.PT_BR] = "https://downloads.example/software/apo-ident/identmodule_br.php";
		}

		private void InitTestLinks()
		{
			IdentModuleLinks = new Dictionary<LocaleType, string>();
			ApoIdentLinks = new Dictionary<LocaleType, string>();
			QuantifierModuleLinks = new Dictionary<LocaleType, string>();

			// Same seeding as InitLinks, so both tables hold the same keys and differ only in
			// addresses.
			foreach (LocaleType value in Enum.GetValues(typeof(LocaleType)))
			{
				if (value == LocaleType.NOT_AVAILABLE)
				{
					continue;
				}
				ApoIdentLinks.Add(value, "NO_LINK");
				IdentModuleLinks.Add(value, "NO_LINK");
				QuantifierModuleLinks.Add(value, "NO_LINK");
			}

			ApoIdentLinks[LocaleType.DE_DE] = "https://cid-testing.example/cidtool/apoident.php";
			IdentModuleLinks[LocaleType.DE_DE] = "https://cid-testing.example/cidtool/identmodul.php";
			QuantifierModuleLinks[LocaleType.DE_DE] = "https:cid-testing.example/cidtool/quantifiermodul.php";

			ApoIdentLinks[LocaleType.EnglishUS] = "cid-testing.example/cidtool/apoident_en.php";
			IdentModuleLinks[LocaleType.EnglishUS] = "cid-testing.example/cidtool/identmodule_en.php";

			ApoIdentLinks[LocaleType.PT_BR] = "cid-testing.example/cidtool/apoident_br.php";
			IdentModuleLinks[LocaleType.PT_BR] = "cid-testing.example/cidtool/identmodule_br.php";

		}

		public static bool IsTestMode
		{
			get
			{
				// Only the exact string "1" enables test links; an unset variable gives null and
				// selects production links.
				return Environment.GetEnvironmentVariable("APOIDENT_SOFTWARE_UPGRADE_TEST_LINKS") == "1";
			}
		}
	}
}
