using System;
using System.Reflection;

namespace Obrinex.Common.I18n
{
	public static class I18NEnumExtension
	{
		/// <summary>
		/// The translated text of an enum member from its <see cref="I18NEnumGetStringAttribute"/>
		/// or <see cref="I18NEnumGetPluralStringAttribute"/>; a member with neither gives its name.
		/// The plural form needs the plural attribute.
		/// </summary>
		public static string xGetI18nString (this Enum value, bool plural = false)
		{
			FieldInfo field = value.GetType ().GetField (value.ToString ());
			var plural_attribute = field?.GetCustomAttribute<I18NEnumGetPluralStringAttribute> ();
			if (plural_attribute != null)
				return plural_attribute.GetTranslatedStringValue (plural);
			if (plural)
				throw new ArgumentException (string.Format ("{0}.{1} has no plural string.", value.GetType ().Name, value));
			var attribute = field?.GetCustomAttribute<I18NEnumGetStringAttribute> ();
			return attribute != null ? attribute.TranslatedStringValue : value.ToString ();
		}

		/// <summary>
		/// The member of <paramref name="enum_type"/> whose translated text (singular or plural) is
		/// <paramref name="text"/>.
		/// </summary>
		public static Enum xParseToI18nEnum (string text, Type enum_type)
		{
			foreach (Enum value in Enum.GetValues (enum_type)) {
				if (value.xGetI18nString (false) == text)
					return value;
				if (value.GetType ().GetField (value.ToString ())?.GetCustomAttribute<I18NEnumGetPluralStringAttribute> () != null
				    && value.xGetI18nString (true) == text)
					return value;
			}
			throw new ArgumentException (string.Format ("'{0}' is no text of {1}.", text, enum_type.Name));
		}
	}
}
