/*
 * Parses a program's command line by reflection over the Option properties of the derived class.
 * The constructor creates the four standard options, lets the subclass describe itself and add its
 * own options, and then walks the arguments once. Each argument is matched exactly against an
 * option's long name, and an option with a parameter takes the next argument as its value.
 * Arguments that match nothing go to UnhandledArgs. After parsing, --help prints the help text and
 * ends the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Obrinex.Unix;

namespace Obrinex.Common.CommandLineArgsParser
{
	/// <summary>
	/// Base of a program's command line: the derived class describes the program in
	/// <see cref="InitializeSections"/> and creates its options (properties of type
	/// <see cref="Option{T}"/>) in <see cref="InitializeOptions"/>; the arguments are parsed
	/// right after. Arguments that match no option are collected in <see cref="UnhandledArgs"/>.
	/// With --help the help is printed and the program exits with <see cref="Option.ExitCode"/>.
	/// </summary>
	public abstract class Parser
	{
		protected Parser (string program_name, string [] args)
		{
			ProgramName = program_name;
			AllArgs = new List<string> (args);

			Help = new Option<bool> { LongName = "--help", Explanation = "Shows this help." };
			Debug = new Option<bool> { LongName = "--debug", Explanation = "Writes debug output." };
			Quiet = new Option<bool> { LongName = "--quiet", Explanation = "Writes no output." };
			LogFile = new Option<string> { LongName = "--log-file", ParameterName = "FILE", HasParameter = true,
			                               Parser = (values, type, number_of_calls) => values [0],
			                               Explanation = "Writes the output to FILE." };

			InitializeSections ();
			// Options must be assigned to properties before Parse runs, because Parse finds them
			// only by reading those properties.
			InitializeOptions ();
			Parse ();

			// The process exits inside the base constructor, so no derived constructor body runs
			// after --help.
			if (Help.Value) {
				Console.WriteLine (HelpText);
				Environment.Exit (Option.ExitCode);
			}
		}

		protected abstract void InitializeSections ();

		protected abstract void InitializeOptions ();

		void Parse ()
		{
			List<Option> options = Options.ToList ();
			for (int i = 0; i < AllArgs.Count; i++) {
				// Matching is exact and case-sensitive, so "--help=x" or "--HELP" ends up in
				// UnhandledArgs.
				Option option = options.FirstOrDefault (o => o.LongName == AllArgs [i]);
				if (option == null) {
					UnhandledArgs.Add (AllArgs [i]);
					continue;
				}

				List<string> values = new List<string> ();
				if (option.HasParameter) {
					// An option with a parameter that comes last has nothing to take; "--log-file"
					// alone raises this error.
					if (i + 1 == AllArgs.Count)
						throw new Exception (string.Format (Catalog.GetString ("{0} needs the parameter {1}."), option.LongName, option.ParameterName));
					// The ++i skips the parameter, so it is never matched as an option itself.
					values.Add (AllArgs [++i]);
				}

				try {
					option.Parse (values);
				} catch (Exception ex) {
					// The message gets the option name in front, for example "--log-file: ...",
					// and the original exception is kept as the inner one.
					throw new Exception (string.Format ("{0}: {1}", option.LongName, ex.Message), ex);
				}
			}
		}

		/// <summary>The enabled options, the standard ones first.</summary>
		IEnumerable<Option> Options {
			get {
				List<Type> types = new List<Type> ();
				// Walks from the derived type up to object and inserts each type at the front, so
				// base-class properties (the standard options) come first.
				for (Type type = GetType (); type != typeof (object); type = type.BaseType)
					types.Insert (0, type);

				// DeclaredOnly lists each property once, on the type that declares it; options
				// that are unassigned (null) or disabled are dropped.
				return types.SelectMany (t => t.GetProperties (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				            .Where (p => typeof (Option).IsAssignableFrom (p.PropertyType))
				            .Select (p => (Option) p.GetValue (this))
				            .Where (o => o != null && !o.Disabled);
			}
		}

		string HelpText {
			get {
				StringBuilder text = new StringBuilder ();
				if (!string.IsNullOrEmpty (ProgramCallSection.Description))
					text.AppendLine (ProgramCallSection.Description).AppendLine ();

				text.AppendLine (Catalog.GetString ("Options:"));
				foreach (Option option in Options.Where (o => !o.Undocumented)) {
					string call = option.HasParameter ? option.LongName + " " + option.ParameterName : option.LongName;
					// The call column is padded to 28 characters; a second line under it shows the
					// allowed values when there are any.
					text.AppendLine (string.Format ("  {0,-28} {1}", call, option.Explanation));
					string values = string.Join (", ", option.ShownValues);
					if (values.Length != 0)
						text.AppendLine (string.Format ("  {0,-28}   {1}: {2}", string.Empty, option.ParameterName, values));
				}
				return text.ToString ();
			}
		}

		public string ProgramName { get; }

		public List<string> AllArgs { get; }

		public List<string> UnhandledArgs { get; } = new List<string> ();

		public Section ProgramCallSection { get; } = new Section ();

		public Option<bool> Help { get; }

		public Option<bool> Debug { get; }

		public Option<bool> Quiet { get; }

		public Option<string> LogFile { get; }
	}
}
