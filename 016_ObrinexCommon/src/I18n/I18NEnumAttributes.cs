using System;
using Obrinex.Unix;

namespace Obrinex.Common.I18n
{
	/// <summary>
	/// The text shown for an enum member; it is translated when read.
	/// </summary>
	[AttributeUsage (AttributeTargets.Field)]
	public class I18NEnumGetStringAttribute : Attribute
	{
		public I18NEnumGetStringAttribute (string value)
		{
			StringValue = value;
		}

		public string StringValue { get; }

		public string TranslatedStringValue => Catalog.GetString (StringValue);
	}

	/// <summary>
	/// The singular and plural texts shown for an enum member; they are translated when read.
	/// </summary>
	[AttributeUsage (AttributeTargets.Field)]
	public class I18NEnumGetPluralStringAttribute : Attribute
	{
		public I18NEnumGetPluralStringAttribute (string value, string plural_value)
		{
			StringValue = value;
			PluralStringValue = plural_value;
		}

		public string StringValue { get; }

		public string PluralStringValue { get; }

		public string GetTranslatedStringValue (bool plural)
		{
			return Catalog.GetPluralString (StringValue, PluralStringValue, plural ? 2 : 1);
		}
	}
}
