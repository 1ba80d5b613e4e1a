using System;

namespace Obrinex.Common
{
	/// <summary>
	/// Marks a property that <see cref="XmlObject"/> writes and reads as an element of the same
	/// name. An element named <paramref name="caseUnsensitiveAlias"/> in any letter case (the name
	/// used by older files) is read into the property as well.
	/// </summary>
	[AttributeUsage (AttributeTargets.Property)]
	public class XmlSerializationAttribute : Attribute
	{
		public XmlSerializationAttribute (string caseUnsensitiveAlias = null)
		{
			CaseUnsensitiveAlias = caseUnsensitiveAlias;
		}

		public string CaseUnsensitiveAlias { get; }
	}
}
