/*
 * Ready-made OptionParser delegates that read the first parameter as an enum member or as an
 * unsigned integer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Obrinex.Unix;

namespace Obrinex.Common.CommandLineArgsParser
{
	/// <summary>Parsers for the usual option value types.</summary>
	public static class StandardParser
	{
		public static object EnumParser (List<string> values, Type type, int number_of_calls)
		{
			// Checking first gives a message that lists the valid names; IsDefined is
			// case-sensitive, so "png" does not match PNG.
			if (!Enum.IsDefined (type, values [0]))
				throw new Exception (string.Format (Catalog.GetString ("'{0}' is not one of: {1}"),
				                                    values [0], string.Join (", ", Enum.GetNames (type))));
			return Enum.Parse (type, values [0]);
		}

		public static object UInt32Parser (List<string> values, Type type, int number_of_calls)
		{
			// NumberStyles.None accepts digits only, so "+5", " 5" or "1,000" throw.
			return uint.Parse (values [0], NumberStyles.None, CultureInfo.InvariantCulture);
		}
	}
}
