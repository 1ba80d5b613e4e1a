/*
 * Entry point that initialises translations, parses the arguments and runs the Upgrader. A
 * parameter error prints a message, sets exit code -1 and falls back to help arguments; any other
 * error exits with 1.
 */
using System;
using Obrinex.Unix;
using Obrinex.Common.CommandLineArgsParser;
using Obrinex.Common.I18n;
using System.Runtime.Versioning;

namespace SoftwareUpgrader
{
	[SupportedOSPlatform("windows")]
	class MainClass
	{
		public static void Main(string[] args)
		{
			try
			{
				I18NCreator.Init("Obrinex", false);

				Args arguments;
				try
				{
					arguments = new Args("software-upgrader", args);
				}
				catch (Exception ex)
				{
					string message = String.Format(Catalog.GetString("Error reading parameters: {0}"), ex.Message);
					message = "\n" + message + "\n";

					Console.WriteLine(message);
					Option<object>.ExitCode = -1;

					arguments = new Args("software-upgrader", new string[] { "--help" });
				}

				Upgrader upgrader = new Upgrader(arguments);
				upgrader.Start();
			}
			catch (Exception ex)
			{
				Console.WriteLine("Unknown error: {0}", ex);
				Environment.Exit(1);
			}
			Environment.Exit(0);
		}
	}
}
