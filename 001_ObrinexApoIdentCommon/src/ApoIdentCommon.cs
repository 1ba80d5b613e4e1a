/*
 * Packs a list of text fields into a Base64 block that carries a SHA-256 checksum, and unpacks
 * such a block back into a typed address record after checking it. Encode writes each entry as its
 * own line, hashes those lines together with a constant secret, and appends the hex digest as the
 * last line before Base64 encoding. Decode reverses these steps and rejects data whose digest
 * doesn't match. DecodedBase64Address converts to a string array in the same six-field order its
 * constructor reads, so an address can be fed back to Encode.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.IO;
using System.Globalization;

namespace Obrinex.ApoIdentCommon
{
  [DataContract(Name = "DecodedBase64Address", Namespace = "http://schemas.datacontract.org/2004/07/Obrinex.ApoIdentCommon.ApoIdentInterface")]
  public class DecodedBase64Address : IExtensibleDataObject
  {
    /// <summary>
    /// Expects at least six entries in fixed order; fewer throw IndexOutOfRangeException, and the
    /// sixth must parse as a date under the invariant culture.
    /// </summary>
    public DecodedBase64Address(string[] address_data)
    {
      CustomerNumber = address_data[0];
      Company        = address_data[1];
      Street         = address_data[2];
      Town           = address_data[3];
      Creator        = address_data[4];
      TimeStamp      = DateTime.Parse(address_data[5], CultureInfo.InvariantCulture);
    }


    [DataMember] public string CustomerNumber {get; private set;}
    [DataMember] public string Company        {get; private set;}
    [DataMember] public string Street         {get; private set;}
    [DataMember] public string Town           {get; private set;}
    [DataMember] public string Creator        {get; private set;}
    [DataMember] public DateTime TimeStamp    {get; private set;}

    public ExtensionDataObject extension_data;
    public ExtensionDataObject ExtensionData
    {
      get { return extension_data; }
      set { extension_data = value; }
    }


    /// <summary>
    /// Formats TimeStamp with the invariant culture so the constructor's invariant parse can read
    /// it back.
    /// </summary>
    public static implicit operator string[] (DecodedBase64Address address)
    {
      return new string[]
      {
        address.CustomerNumber,
        address.Company,
        address.Street,
        address.Town,
        address.Creator,
        address.TimeStamp.ToString(CultureInfo.InvariantCulture)
      };
    }
  }


  public static class Base64AddressData
  {
    /// <summary>
    /// Appended to the text before hashing, so the checksum depends on it as well as on the data.
    /// </summary>
    private const string SECRET = "<CHECKSUM_SECRET>";

    public static string Encode(string[] entries)
    {
      var builder = new StringBuilder();

      foreach (var entry in entries)
      {
        if (entry.Contains('\n'))
        {
          var exception_text = Obrinex.Unix.Catalog.GetString("Cannot encode entries which contain newlines.");
          throw new ArgumentException(exception_text);
        }

        builder.AppendLine(entry);
      }

      // StringBuilder + string uses the builder's text, so the hash covers every entry with its
      // line ending plus the secret; the digest itself gets no trailing newline.
      var server_hash = Sha256(builder + SECRET);

      var data = builder.ToString() + server_hash;

      return Convert.ToBase64String(Encoding.UTF8.GetBytes(data), Base64FormattingOptions.InsertLineBreaks);
    }


    public static DecodedBase64Address Decode(string base64_data)
    {
      var raw_bytes  = Convert.FromBase64String(base64_data);
      var raw_output = Encoding.UTF8.GetString(raw_bytes);

      // The digest is the text after the last newline; with no newline the index is -1 and
      // Substring(0, -1) throws.
      var checksum_idx = raw_output.LastIndexOf('\n');
      var checksum = raw_output.Substring(checksum_idx + 1);

      var to_be_hashed = raw_output.Substring(0, checksum_idx);
      // AppendLine ended the last entry with Environment.NewLine; the '\n' dropped by the
      // substring is added back so the hashed text matches what Encode hashed.
      var calculated_checksum = Sha256(to_be_hashed + '\n' + SECRET);

      if (checksum != calculated_checksum)
      {
        var exception_text = Obrinex.Unix.Catalog.GetString("Cannot decode data. The consistency check failed.");
        throw new InvalidDataException(exception_text);
      }

      // Splitting on both line-ending forms separates the entries in the order the constructor
      // reads them.
      return new DecodedBase64Address(to_be_hashed.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
    }


    private static string Sha256(string text)
    {
      var hashBuilder = new StringBuilder();

      // Hashes the UTF-8 bytes and writes each byte as two lowercase hex digits, giving a
      // 64-character string; for example byte 0x0A becomes "0a".
      SHA256
        .HashData(Encoding.UTF8.GetBytes(text).AsSpan(0, Encoding.UTF8.GetByteCount(text)))
        .ToList()
        .ForEach(b => hashBuilder.Append(b.ToString("x2")));

      return hashBuilder.ToString();
    }
  }
}
