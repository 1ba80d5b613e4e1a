using System;
using System.Collections.Generic;
using Obrinex.Unix;

namespace Obrinex.Common.CommandLineArgsParser
{
	/// <summary>
	/// Turns the parameters given to an option into its value; <paramref name="number_of_calls"/>
	/// counts how often the option was given so far. A null result leaves the value unchanged.
	/// </summary>
	public delegate object OptionParser (List<string> values, Type type, int number_of_calls);

	/// <summary>
	/// The part of a command line option that does not depend on its value type.
	/// </summary>
	public abstract class Option
	{
		/// <summary>The code the program exits with after printing the help.</summary>
		public static int ExitCode { get; set; }

		public string LongName { get; set; }

		public string ParameterName { get; set; }

		public bool HasParameter { get; set; }

		public string Explanation { get; set; }

		/// <summary>An undocumented option works but is left out of the help.</summary>
		public bool Undocumented { get; set; }

		/// <summary>A disabled option is neither parsed nor shown.</summary>
		public bool Disabled { get; set; }

		/// <summary>Where not empty, the only values the parameter may take.</summary>
		public List<string> PredefinedValues { get; } = new List<string> ();

		protected int NumberOfCalls { get; private set; }

		public void AddEnumerationToPredefinedValues (Type enum_type)
		{
			PredefinedValues.AddRange (Enum.GetNames (enum_type));
		}

		internal void Parse (List<string> values)
		{
			NumberOfCalls++;
			if (HasParameter && PredefinedValues.Count != 0 && !PredefinedValues.Contains (values [0]))
				throw new Exception (string.Format (Catalog.GetString ("Invalid value '{0}' for {1}, possible values: {2}"),
				                                    values [0], LongName, string.Join (", ", PredefinedValues)));
			SetValue (values);
		}

		protected abstract void SetValue (List<string> values);

		/// <summary>The values shown in the help: the predefined ones, else the members of an enum type.</summary>
		internal abstract IEnumerable<string> ShownValues { get; }
	}

	public class Option<T> : Option
	{
		public T Value { get; set; }

		public OptionParser Parser { get; set; }

		protected override void SetValue (List<string> values)
		{
			if (!HasParameter && Parser == null) {
				Value = (T) (object) true;
				return;
			}
			object value = Parser (values, typeof (T), NumberOfCalls);
			if (value != null)
				Value = (T) value;
		}

		internal override IEnumerable<string> ShownValues {
			get {
				if (PredefinedValues.Count != 0)
					return PredefinedValues;
				return typeof (T).IsEnum ? Enum.GetNames (typeof (T)) : Array.Empty<string> ();
			}
		}

		public static explicit operator T (Option<T> option)
		{
			return option.Value;
		}
	}
}
