/*
 * Tests the version rules of the upgrader: comparing installer file names with versions read from
 * the registry, reading an installer's name, length and date from HTTP header text, and deciding
 * whether the upgrade delay has passed. The lookup unit's constructor reads the registry, so
 * NewApoIdentLookupUnit builds a partly set up unit for those tests.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Obrinex.ApoIdentCommon.SoftwareUpgrader;
using Obrinex.Common;
using Obrinex.Common.I18n;
using UpgradeType = SoftwareUpgrader.VersionComparerer.UpgradeType;

namespace SoftwareUpgrader.Tests
{
	public class VersionRulesTests
	{
		/// <summary>
		/// A higher first or second number gives Major (2.4.3 to 2.5.0), while a higher third
		/// number only gives Minor (2.4.3 to 2.4.5); an equal or older file, or the registry value
		/// NOT_AVAILABLE, gives None with version 0.0.0.
		/// </summary>
		[Theory]
		[InlineData ("NextStep_Apo-Ident_2.5.0_DE.exe", "2.4.3", UpgradeType.Major, "2.5.0")]
		[InlineData ("NextStep_Apo-Ident_3.0.1_DE.exe", "2.9.0", UpgradeType.Major, "3.0.1")]
		[InlineData ("NextStep_Apo-Ident_2.4.5_DE.exe", "2.4.3", UpgradeType.Minor, "2.4.5")]
		[InlineData ("NextStep_Apo-Ident_2.4.3_DE.exe", "2.4.3", UpgradeType.None, "0.0.0")]
		[InlineData ("NextStep_Apo-Ident_2.4.1_DE.exe", "2.4.3", UpgradeType.None, "0.0.0")]
		[InlineData ("NextStep_Apo-Ident_2.5.0_DE.exe", "NOT_AVAILABLE", UpgradeType.None, "0.0.0")]
		public void ApoIdentInstaller_ComparedWithTheInstalledVersion (string file, string registry, UpgradeType type, string version)
		{
			VersionComparerer.Result result = VersionComparerer.CompareApoIdentFileAndRegistry (file, registry);

			Assert.Equal (type, result.UpgradeType);
			Assert.Equal (new Version (version), result.Version);
		}

		/// <summary>
		/// Module versions are compared first: a higher version is Major even when its id is lower
		/// than the installed one. With equal versions a higher id is Minor and an equal or lower
		/// id None; the id's dash becomes a dot in Result.Id.
		/// </summary>
		[Theory]
		[InlineData ("IdentModul_DE_2.5.0_2024-03.exe", "2.4.0-2024-05", UpgradeType.Major, "2.5.0", "2024.3")]
		[InlineData ("IdentModul_DE_2.4.0_2024-07.exe", "2.4.0-2024-05", UpgradeType.Minor, "2.4.0", "2024.7")]
		[InlineData ("IdentModul_DE_2.4.0_2024-05.exe", "2.4.0-2024-05", UpgradeType.None, "0.0.0", "0.0.0")]
		[InlineData ("IdentModul_DE_2.4.0_2023-12.exe", "2.4.0-2024-05", UpgradeType.None, "0.0.0", "0.0.0")]
		public void ModuleInstaller_ComparedByVersionThenById (string file, string registry, UpgradeType type, string version, string id)
		{
			VersionComparerer.Result result = VersionComparerer.CompareAnalysisModuleFileAndRegistry (file, registry);

			Assert.Equal (type, result.UpgradeType);
			Assert.Equal (new Version (version), result.Version);
			Assert.Equal (new Version (id), result.Id);
		}

		/// <summary>
		/// Two responses, as a redirect gives them: the file name comes from the Location of the
		/// first, and the length and date come from the second. {0:R} writes the date in RFC 1123
		/// form marked GMT without converting it.
		/// </summary>
		const string CURL_ANSWER =
			"HTTP/1.1 302 Found\r\n" +
			"Location: https://downloads.example/files/NextStep_Apo-Ident_2.5.0_DE.exe\r\n" +
			"\r\n" +
			"HTTP/1.1 200 OK\r\n" +
			"Last-Modified: {0:R}\r\n" +
			"Content-Length: 73400320\r\n" +
			"Content-Type: application/octet-stream\r\n";

		[Fact]
		public void CurlAnswer_GivesInstallerNameLengthAndDate ()
		{
			LookupUnit unit = NewApoIdentLookupUnit (0);

			unit.SetFromLookup (string.Format (CultureInfo.InvariantCulture, CURL_ANSWER, new DateTime (2025, 3, 4, 10, 20, 30)));

			Assert.Equal ("NextStep_Apo-Ident_2.5.0_DE.exe", unit.FileName);
			Assert.Equal (73400320, unit.FileLength);
			// The date was formatted as UTC, so PublisherDate is compared after converting it to
			// UTC.
			Assert.Equal (new DateTime (2025, 3, 4, 10, 20, 30), unit.PublisherDate.ToUniversalTime ());
			Assert.True (unit.IsValid);
		}

		[Theory]
		[InlineData ("Last-Modified", "cannot find creation date")]
		[InlineData ("Content-Length", "cannot find file content length")]
		[InlineData ("Location", "cannot find file name")]
		public void CurlAnswerWithoutAHeader_Throws (string header, string message)
		{
			LookupUnit unit = NewApoIdentLookupUnit (0);
			// The pattern removes the whole header line, its CRLF included.
			string answer = Regex.Replace (string.Format (CultureInfo.InvariantCulture, CURL_ANSWER, DateTime.UtcNow), header + ":.*\r\n", string.Empty);

			// Assert.Throws matches the exact type, so a plain Exception is required, not a
			// subclass.
			var ex = Assert.Throws<Exception> (() => unit.SetFromLookup (answer));

			Assert.Contains (message, ex.Message);
		}

		/// <summary>An upgrade counts once the delay has passed since the day it was published.</summary>
		[Theory]
		[InlineData (2, 3u, false)]
		[InlineData (4, 3u, true)]
		[InlineData (0, 0u, true)]
		public void Delay_CountsFromThePublishingDay (int days_ago, uint delay_days, bool outdated)
		{
			// With a delay of 3 days, an upgrade published 2 days ago does not count and one
			// published 4 days ago does; with no delay, one published now already counts.
			LookupUnit unit = NewApoIdentLookupUnit (delay_days);

			unit.SetFromLookup (string.Format (CultureInfo.InvariantCulture, CURL_ANSWER, DateTime.UtcNow.AddDays (-days_ago)));

			Assert.Equal (outdated, unit.DelayIsOutdated);
		}

		/// <summary>
		/// The constructor reads the installed versions from the registry, which throws off
		/// Windows. It is run on a blank unit up to that read (which sets the delay, type and
		/// header patterns); the installer-name pattern it would build next is then set as it
		/// builds it for Apo-Ident.
		/// </summary>
		static LookupUnit NewApoIdentLookupUnit (uint delay_days)
		{
			var unit = (LookupUnit) RuntimeHelpers.GetUninitializedObject (typeof (LookupUnit));
			ConstructorInfo constructor = typeof (LookupUnit).GetConstructors () [0];
			// Invoke with a target runs the constructor on the existing object, so what it set
			// before the registry read stays; reflection wraps the thrown exception.
			var ex = Assert.Throws<TargetInvocationException> (() => constructor.Invoke (unit, new object [] {
				InstallationProjectType.NextStepApoIdent, CatalogLocale.LocaleType.DE_DE, delay_days, new VersionSearcher () }));
			Assert.IsType<PlatformNotSupportedException> (ex.InnerException);

			unit.FileRegex = new Regex (StringEnum.GetStringValue (InstallationProjectType.NextStepApoIdent) + @"_\d+\.\d+\.\d+.+\.exe");
			return unit;
		}
	}
}
