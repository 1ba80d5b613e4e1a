/*
 * Describes one product's candidate installer and decides whether it is newer than the installed
 * version. The constructor reads the installed version and locale through the VersionSearcher. The
 * installer's name, size and date then come either from HTTP header text (SetFromLookup) or from a
 * local file (SetFromDownloads). Every FileName assignment reruns the version comparison, and
 * CanDownload, DelayIsOutdated and the relevant major and minor ids are derived from that result.
 */
using System;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Obrinex.ApoIdentCommon.SoftwareUpgrader;
using System.IO;
using Obrinex.Common.I18n;
using System.Globalization;
using Obrinex.Common;
using System.Runtime.Versioning;
using LocaleType = Obrinex.Common.I18n.CatalogLocale.LocaleType;

namespace SoftwareUpgrader
{
	public class LookupUnit
	{
		/// <summary>
		/// Stays at MaxValue until a lookup or a local file supplies a real date.
		/// </summary>
		public DateTime PublisherDate { get; private set; } = DateTime.MaxValue;

		public string Url { get; set; } = string.Empty;

		/// <summary>
		/// Greedy up to the last "GMT" on the header line; SetFromLookup strips the prefix before
		/// parsing.
		/// </summary>
		private Regex LastModifiedRegex { get; set; } = new Regex("Last-Modified:.+GMT");

		private Regex ContentLengthRegex { get; set; } = new Regex(@"Content-Length: \d+");

		[SupportedOSPlatform("windows")]
		public LookupUnit(InstallationProjectType product_type, LocaleType locale, uint delay_days, VersionSearcher searcher)
		{
			DelayDays = delay_days;
			ProjectType = product_type;
			ProjectLocale = locale;

			VersionResult = new VersionComparerer.Result();

			// RegistryVersion must be set before FileName is assigned below, because the FileName
			// setter compares against it.
			RegistryVersion = searcher.GetFullVersion(ProjectType);
			RegistryLocale = searcher.GetModuleLocale(ProjectType);

			// For NextStepApoIdent the registry locale is replaced by the requested one, so
			// HasLocalInstallation depends only on the installed version.
			if (ProjectType == InstallationProjectType.NextStepApoIdent)
			{
				RegistryLocale = ProjectLocale;
			}

			string product_name = StringEnum.GetStringValue(product_type);

			// NextStepApoIdent requires the underscore directly after the product name, while the
			// two modules allow extra text in between; any other type leaves FileRegex null.
			switch (ProjectType)
			{
				case InstallationProjectType.NextStepApoIdent:
					FileRegex = new Regex(product_name + @"_\d+\.\d+\.\d+.+\.exe");
					break;
				case InstallationProjectType.IdentModule:
					FileRegex = new Regex(product_name + @".*_\d+\.\d+\.\d+.+\.exe");
					break;
				case InstallationProjectType.QuantifierModule:
					FileRegex = new Regex(product_name + @".*_\d+\.\d+\.\d+.+\.exe");
					break;
			}

			// Goes through the setter, so VersionResult is replaced by a comparison against an
			// empty file name.
			FileName = String.Empty;
		}

		public void SetFromLookup(string text)
		{
			// The backing field is cleared without a comparison, so if any step below throws,
			// IsValid stays false.
			file_name = String.Empty;

			string match = LastModifiedRegex.Match(text).Value;
			if (String.IsNullOrEmpty(match))
			{
				throw new Exception("Lookup - cannot find creation date.");
			}
			match = match.Replace("Last-Modified: ", string.Empty);

			PublisherDate = DateTime.Parse(match, CultureInfo.InvariantCulture);

			match = ContentLengthRegex.Match(text).Value;
			if (String.IsNullOrEmpty(match))
			{
				throw new Exception("Lookup - cannot find file content length.");
			}

			// Only "Content-Length:" is removed, so " 1234" remains, and int.Parse accepts the
			// leading space, giving 1234.
			match = match.Replace("Content-Length:", string.Empty);
			FileLength = int.Parse(match);

			Trace.Assert(FileRegex != null, "this.FileRegex != null");
			// Takes the first installer name in the text that fits the product's pattern.
			match = FileRegex.Match(text).Value;
			if (String.IsNullOrEmpty(match))
			{
				throw new Exception("Lookup - cannot find file name.");
			}
			FileName = match;
		}

		public void SetFromDownloads(FileInfo file)
		{
			try
			{
				PublisherDate = file.CreationTime;
				// Lengths beyond int range do not fit this cast; any exception in this block
				// leaves the unit invalid through an empty FileName.
				FileLength = (int)file.Length;

				FileName = file.Name;
			}
			catch (Exception)
			{
				FileName = string.Empty;
			}
		}

		public void Write()
		{
			Upgrader.AddLine();
			Console.WriteLine("Compare {0} versions (on this computer):", ProjectType);
			Console.WriteLine("Project:       {0}", ProjectType);
			Console.WriteLine("IsValid:       {0}", IsValid);
			Console.WriteLine("Locale:        {0}", ProjectLocale);
			Console.WriteLine("FileName:      {0}", FileName);
			Console.WriteLine("FileLength:    {0}", FileLength);
			Console.WriteLine("PublisherDate: {0}", PublisherDate);
			Console.WriteLine("RegistryLoc:   {0}", RegistryLocale);
			Console.WriteLine("RegistryVer:   {0}", RegistryVersion);
			Console.WriteLine("CanDownload:   {0}", CanDownload);
			Console.WriteLine("CanInstall:    {0}", CanInstall);
			Console.WriteLine("LocalInstalled:{0}", HasLocalInstallation);
			Console.WriteLine("Rel Major-ID:  {0}", GetRelevantMajorId());
			Console.WriteLine("Rel Minor-ID:  {0}", GetRelevantMinorId());
			Console.WriteLine("DelayDays:     {0}", DelayDays);
			Console.WriteLine("DelayIsOut:    {0}", DelayIsOutdated);
			Console.Write(VersionResult);
			Upgrader.AddLine();
			Console.WriteLine();
		}

		/// <summary>
		/// A download counts as complete only when the file exists and both its name and byte
		/// length equal the looked-up values.
		/// </summary>
		public bool IsDownloadFile(FileInfo other_file)
		{
			if (!other_file.Exists)
			{
				return false;
			}

			if (FileName != other_file.Name)
			{
				return false;
			}

			return FileLength == other_file.Length;
		}

		/// <summary>
		/// A pending upgrade whose delay has passed reports the new version; otherwise the
		/// installed one is used, with -1 when nothing is installed.
		/// </summary>
		public int GetRelevantMajorId()
		{
			if (VersionResult.UpgradeType != VersionComparerer.UpgradeType.None && DelayIsOutdated)
			{
				return VersionResult.Version.Major;
			}

			if (RegistryVersion == "NOT_AVAILABLE")
			{
				return -1;
			}

			// For a registry version "3.7.1" this gives 3, and GetRelevantMinorId gives 7.
			return int.Parse(RegistryVersion.Split('.')[0]);
		}

		public int GetRelevantMinorId()
		{
			if (VersionResult.UpgradeType != VersionComparerer.UpgradeType.None && DelayIsOutdated)
			{
				return VersionResult.Version.Minor;
			}
			if (RegistryVersion == "NOT_AVAILABLE")
			{
				return -1;
			}

			return int.Parse(RegistryVersion.Split('.')[1]);
		}

		public bool IsValid
		{
			get
			{
				return !String.IsNullOrEmpty(FileName);
			}
		}

		public bool DelayIsOutdated
		{
			get
			{
				if (!IsValid)
				{
					return false;
				}

				// set my publisher date to 00:00:00
				DateTime today = new DateTime(PublisherDate.Year, PublisherDate.Month, PublisherDate.Day);
				// Example: published at 15:00 on day D with DelayDays 2, this becomes true once
				// the clock passes midnight starting D+2; with 0 it is true right after midnight
				// of D.
				return DateTime.Now > today.AddDays(DelayDays);
			}
		}

		/// <summary>
		/// Requires an installation in the requested locale, a known installer file and a
		/// comparison that found some upgrade.
		/// </summary>
		public bool CanDownload
		{
			get
			{
				if (!HasLocalInstallation)
				{
					return false;
				}
				if (!IsValid)
				{
					return false;
				}
				if (VersionResult == null)
				{
					return false;
				}
				return VersionResult.UpgradeType != VersionComparerer.UpgradeType.None;
			}
		}

		public string TempFileName
		{
			get
			{
				// For example, IdentModule gives "IdentModule.tmp".
				return ProjectType.ToString() + ".tmp";
			}
		}

		public string FileName
		{
			get
			{
				return file_name;
			}
			private set
			{
				file_name = value;
				if (ProjectType == InstallationProjectType.NextStepApoIdent)
				{
					// NextStepApoIdent installers and the analysis modules use different
					// comparison rules.
					VersionResult = VersionComparerer.CompareApoIdentFileAndRegistry(file_name, RegistryVersion);
				}
				else
				{
					VersionResult = VersionComparerer.CompareAnalysisModuleFileAndRegistry(file_name, RegistryVersion);
				}
			}
		}

		private bool can_install;
		/// <summary>
		/// The stored flag is set from outside, and it is always reported as false without a
		/// matching local installation.
		/// </summary>
		public bool CanInstall
		{
			get
			{
				if (!HasLocalInstallation)
				{
					return false;
				}
				return can_install;
			}
			set
			{
				can_install = value;
			}
		}

		public bool HasLocalInstallation
		{
			get
			{
				// Installed means a known registry version whose locale matches the project
				// locale.
				return (RegistryVersion != "NOT_AVAILABLE" && RegistryLocale == ProjectLocale);
			}
		}

		public uint DelayDays { get; set; }

		public int FileLength { get; private set; }

		public LocaleType ProjectLocale { get; private set; }
		public InstallationProjectType ProjectType { get; private set; }
		private string RegistryVersion { get; set; }
		private LocaleType RegistryLocale { get; set; }
		public VersionComparerer.Result VersionResult { get; private set; }
		public Regex FileRegex { get; set; }

		private string file_name = String.Empty;
	}
}
