using System;

namespace Obrinex.Common
{
	/// <summary>
	/// A string value given to an enum member; read it with <see cref="StringEnum"/>.
	/// </summary>
	[AttributeUsage (AttributeTargets.Field)]
	public class StringValueAttribute : Attribute
	{
		public StringValueAttribute (string value)
		{
			Value = value;
		}

		public string Value { get; }
	}
}
