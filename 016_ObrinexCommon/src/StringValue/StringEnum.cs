using System;
using System.Reflection;

namespace Obrinex.Common
{
	/// <summary>
	/// Reads the <see cref="StringValueAttribute"/> of enum members.
	/// </summary>
	public class StringEnum
	{
		readonly Type enum_type;

		public StringEnum (Type enum_type)
		{
			if (!enum_type.IsEnum)
				throw new ArgumentException (string.Format ("Type '{0}' is not an enum.", enum_type));
			this.enum_type = enum_type;
		}

		/// <summary>The string value of the member named <paramref name="value_name"/>, or null.</summary>
		public string GetStringValue (string value_name)
		{
			return GetStringValue (enum_type.GetField (value_name));
		}

		/// <summary>The string value of <paramref name="value"/>, or null where it has none.</summary>
		public static string GetStringValue (Enum value)
		{
			return GetStringValue (value.GetType ().GetField (value.ToString ()));
		}

		static string GetStringValue (FieldInfo field)
		{
			return field?.GetCustomAttribute<StringValueAttribute> ()?.Value;
		}
	}
}
