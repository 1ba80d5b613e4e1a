/*
 * Checks how Args parses the upgrader's command line, and how two environment variables change its
 * results and those of LinkManager. Each test builds Args or LinkManager directly, then checks the
 * parsed properties, the error message or the returned link. The delay and test-links variables
 * are cleared before and after every test, since all tests share the process environment.
 */
using System;
using Obrinex.ApoIdentCommon.SoftwareUpgrader;
using Obrinex.Common.I18n;

namespace SoftwareUpgrader.Tests
{
	/// <summary>Tests that read or set the process environment run one after the other.</summary>
	[CollectionDefinition ("Environment", DisableParallelization = true)]
	public class EnvironmentCollection
	{
	}

	/// <summary>
	/// Joining the Environment collection keeps these tests from running alongside others that
	/// change the same process-wide variables.
	/// </summary>
	[Collection ("Environment")]
	public class ArgsTests : IDisposable
	{
		public ArgsTests ()
		{
			// xUnit builds a new instance for each test, so clearing here keeps values from an
			// earlier test from leaking in.
			Environment.SetEnvironmentVariable ("APOIDENT_SOFTWARE_UPGRADE_DELAY", null);
			Environment.SetEnvironmentVariable ("APOIDENT_SOFTWARE_UPGRADE_TEST_LINKS", null);
		}

		public void Dispose ()
		{
			Environment.SetEnvironmentVariable ("APOIDENT_SOFTWARE_UPGRADE_DELAY", null);
			Environment.SetEnvironmentVariable ("APOIDENT_SOFTWARE_UPGRADE_TEST_LINKS", null);
		}

		[Fact]
		public void Options_TakeTheirParameters ()
		{
			var args = new Args ("software-upgrader", new [] { "--mode", "InstallUpgrades", "--locale", "PT_BR",
			                                                   "--delay", "5", "--install-type", "QuantifierModule" });

			Assert.Equal (UpgradeExecutionMode.InstallUpgrades, (UpgradeExecutionMode) args.UpgradeMode);
			Assert.Equal (CatalogLocale.LocaleType.PT_BR, (CatalogLocale.LocaleType) args.LocaleType);
			Assert.Equal (5u, (uint) args.DelayInDays);
			Assert.Equal (InstallationProjectType.QuantifierModule, (InstallationProjectType) args.InstallProjectType);
		}

		/// <summary>
		/// A bare mode, a missing value, an unknown or numeric mode, an unknown locale and a
		/// negative delay must all fail with the given message fragment.
		/// </summary>
		[Theory]
		[InlineData ("does not need any parameters", "LookForUpgrades")]
		[InlineData ("needs the parameter MODE", "--mode")]
		[InlineData ("'Upgrade' is not one of", "--mode", "Upgrade")]
		[InlineData ("'2' is not one of", "--mode", "2")]
		[InlineData ("Invalid value 'NOT_AVAILABLE' for --locale", "--locale", "NOT_AVAILABLE")]
		[InlineData ("--delay", "--delay", "-3")]
		public void WrongArguments_Throw (string message, params string [] arguments)
		{
			var ex = Assert.ThrowsAny<Exception> (() => new Args ("software-upgrader", arguments));

			Assert.Contains (message, ex.Message);
		}

		/// <summary>
		/// A numeric variable such as 7 overrides --delay 2, while a non-numeric one such as soon
		/// leaves the option's 2 in place.
		/// </summary>
		[Theory]
		[InlineData ("7", 7u)]
		[InlineData ("soon", 2u)]
		public void DelayVariable_ReplacesTheDelayOption (string variable, uint expected)
		{
			Environment.SetEnvironmentVariable ("APOIDENT_SOFTWARE_UPGRADE_DELAY", variable);

			var args = new Args ("software-upgrader", new [] { "--delay", "2" });

			Assert.Equal (expected, (uint) args.DelayInDays);
		}

		[Fact]
		public void TestLinksVariable_ChoosesTheTestServer ()
		{
			// These links are read before the variable is set, so they come from the normal
			// server.
			string download_link = new LinkManager (CatalogLocale.LocaleType.DE_DE).GetLink (InstallationProjectType.NextStepApoIdent);
			string module_link = new LinkManager (CatalogLocale.LocaleType.DE_DE).GetLink (InstallationProjectType.IdentModule);
			Environment.SetEnvironmentVariable ("APOIDENT_SOFTWARE_UPGRADE_TEST_LINKS", "1");
			var test_links = new LinkManager (CatalogLocale.LocaleType.DE_DE);

			Assert.StartsWith ("https://downloads.example/", download_link);
			Assert.StartsWith ("https://", module_link);
			Assert.StartsWith ("https://cid-testing.example/", test_links.GetLink (InstallationProjectType.NextStepApoIdent));
			// The variable is still set here, and this locale and project pair gives the NO_LINK
			// marker.
			Assert.Equal ("NO_LINK", new LinkManager (CatalogLocale.LocaleType.EnglishUS).GetLink (InstallationProjectType.QuantifierModule));
		}
	}
}
