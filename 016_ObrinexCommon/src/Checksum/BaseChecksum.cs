/*
 * Hashes bytes with the algorithm fixed at construction and returns lowercase hex; subclasses
 * gather their content into bytes and pass it to the protected ComputeHash.
 */
using System;
using System.Security.Cryptography;

namespace Obrinex.Common.Checksum
{
	/// <summary>
	/// A checksum over some content, given as lowercase hex text.
	/// </summary>
	public abstract class BaseChecksum
	{
		public enum HashType
		{
			SHA256,
		}

		protected BaseChecksum (HashType hash_type)
		{
			Type = hash_type;
		}

		public HashType Type { get; }

		public abstract string ComputeHash ();

		protected string ComputeHash (byte [] data)
		{
			byte [] hash = Type switch {
				HashType.SHA256 => SHA256.HashData (data),
				_ => throw new NotSupportedException (Type.ToString ()),
			};
			// ToHexString gives uppercase digits, so a byte 0xAB becomes "ab" only after this
			// lowering.
			return Convert.ToHexString (hash).ToLowerInvariant ();
		}
	}
}
