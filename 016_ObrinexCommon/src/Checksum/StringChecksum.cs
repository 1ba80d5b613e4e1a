using System.Text;

namespace Obrinex.Common.Checksum
{
	/// <summary>
	/// Checksum of a text with a salt: the hash of prefix + text + salt + suffix in the given
	/// encoding (UTF-8 where none is given); a null prefix or suffix adds nothing.
	/// </summary>
	public class StringChecksum : BaseChecksum
	{
		readonly string text;
		readonly string salt;
		readonly string prefix;
		readonly string suffix;
		readonly Encoding encoding;

		public StringChecksum (HashType hash_type, string text, string salt, string prefix, string suffix, Encoding encoding)
			: base (hash_type)
		{
			this.text = text;
			this.salt = salt;
			this.prefix = prefix;
			this.suffix = suffix;
			this.encoding = encoding ?? Encoding.UTF8;
		}

		public override string ComputeHash ()
		{
			return ComputeHash (encoding.GetBytes (prefix + text + salt + suffix));
		}
	}
}
