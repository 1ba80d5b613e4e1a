/*
 * Turns the software upgrader's command line into typed options: the locale to search for, a delay
 * in days, an undocumented installation type and a calling mode. The base parser drives
 * construction and the option setup. Afterwards, this class rejects leftover arguments and lets
 * the APOIDENT_SOFTWARE_UPGRADE_DELAY environment variable override the delay. The log file path
 * is derived from WorkingDir.
 */
using System;
using System.IO;
using Obrinex.Common.CommandLineArgsParser;
using Obrinex.Unix;
using Obrinex.Common.I18n;
using System.Collections.Generic;
using Obrinex.ApoIdentCommon;
using Obrinex.ApoIdentCommon.SoftwareUpgrader;
using System.Globalization;
using LocaleType = Obrinex.Common.I18n.CatalogLocale.LocaleType;

namespace SoftwareUpgrader
{
	public class Args : Parser
	{
		public string WorkingDir { get; private set; } = GlobalFiles.ApoIdentSoftwareUpggradeDir;

		public Args(string program_name, string[] args)
			: base(program_name, args)
		{
			Exit = false;

			// Any argument the base parser could not handle makes construction throw, and
			// MainClass catches that and falls back to help output.
			ParseUnusedArgs();
			// Runs last, so a parsable environment value replaces whatever DelayInDays holds once
			// the base constructor has finished.
			SetDelaydDays();
		}

		protected override void InitializeSections()
		{
			ProgramCallSection.Description = String.Format(Catalog.GetString("Usage:\n{0} OPTIONS\nSearches for software upgrades (QS + IM).\nCopyright © ObriNex GmbH, 2023-2026"), ProgramName);
		}

		protected override void InitializeOptions()
		{
			// The base debug, quiet and log-file options are disabled; this class exposes its own
			// LogFile path instead.
			Debug.Disabled = true;
			Quiet.Disabled = true;
			base.LogFile.Disabled = true;

			// The default comes from DefaultLocale, so it follows the current UI culture unless
			// --locale is given.
			LocaleType = new Option<LocaleType>()
			{
				Value = DefaultLocale,
				LongName = "--locale",
				ParameterName = "LOCALE_TYPE",
				HasParameter = true,
				Parser = StandardParser.EnumParser,
				Explanation = "Defines LOCALE_TYPE for upgrade search"
			};
			LocaleType.AddEnumerationToPredefinedValues(typeof(LocaleType));
			// NOT_AVAILABLE is taken out of the predefined values, leaving only real locales
			// listed for this option.
			LocaleType.PredefinedValues.Remove(Obrinex.Common.I18n.CatalogLocale.LocaleType.NOT_AVAILABLE.ToString());

			DelayInDays = new Option<uint>()
			{
				Value = 0,
				LongName = "--delay",
				ParameterName = "DAYS",
				HasParameter = true,
				Parser = StandardParser.UInt32Parser,
				Explanation = "Delays possible software upgrades for DAYS."
			};

			InstallProjectType = new Option<InstallationProjectType>()
			{
				Value = InstallationProjectType.NextStepApoIdent,
				LongName = "--install-type",
				ParameterName = "TYPE",
				HasParameter = true,
				Undocumented = true,
				Parser = StandardParser.EnumParser,
				Explanation = "Not visible for user"
			};

			UpgradeMode = new Option<UpgradeExecutionMode>()
			{
				Value = UpgradeExecutionMode.None,
				LongName = "--mode",
				ParameterName = "MODE",
				HasParameter = true,
				Undocumented = false,
				Parser = StandardParser.EnumParser,
				Explanation = "Calling MODE"
			};
		}

		private void ParseUnusedArgs()
		{
			if (UnhandledArgs.Count != 0)
			{
				throw new Exception(Catalog.GetString("The application does not need any parameters."));
			}
		}

		private void SetDelaydDays()
		{
			string t = Environment.GetEnvironmentVariable("APOIDENT_SOFTWARE_UPGRADE_DELAY");
			// An unset, empty or non-numeric variable, including a negative number such as "-3",
			// leaves DelayInDays unchanged, while "7" sets it to 7.
			uint delay_days = 0;
			if (!string.IsNullOrEmpty(t) && uint.TryParse(t, out delay_days))
			{
				DelayInDays.Value = delay_days;
			}
		}

		/// <summary>
		/// Has the shape of an option parser callback: it ignores its arguments, prints every
		/// locale except NOT_AVAILABLE and returns null.
		/// </summary>
		public object ShowLocaleTypesParser(List<string> values, Type type, int number_of_calls)
		{
			Console.WriteLine("Possible values for locale types:");
			foreach (LocaleType value in Enum.GetValues(typeof(LocaleType)))
			{
				if (value != Obrinex.Common.I18n.CatalogLocale.LocaleType.NOT_AVAILABLE)
				{
					Console.WriteLine("\t{0}", (object)value);
				}
			}
			Console.WriteLine();
			return null;
		}

		private LocaleType DefaultLocale
		{
			get
			{
				// The check is case-sensitive, so a culture such as "de-AT" yields DE_DE, while
				// "fr-FR" yields EnglishUS.
				if (!CultureInfo.CurrentUICulture.ToString().StartsWith("de", StringComparison.InvariantCulture))
				{
					return Obrinex.Common.I18n.CatalogLocale.LocaleType.EnglishUS;
				}

				return Obrinex.Common.I18n.CatalogLocale.LocaleType.DE_DE;
			}
		}

		public string LogFile
		{
			get
			{
				return Path.Combine(WorkingDir, "upgrader-log.txt");
			}
		}

		public Option<UpgradeExecutionMode> UpgradeMode { get; private set; }
		public Option<LocaleType> LocaleType { get; private set; }
		public Option<uint> DelayInDays { get; private set; }
		public Option<InstallationProjectType> InstallProjectType { get; set; }
		public bool Exit { get; private set; }
	}
}
