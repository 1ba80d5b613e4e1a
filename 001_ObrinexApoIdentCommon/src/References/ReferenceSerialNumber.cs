/*
 * Builds regex patterns for reference serial numbers. The template takes two digits, a two-digit
 * number from 01 to 53, the type letter placed at {0}, a hyphen and three digits, so "2107W-123"
 * matches the white pattern. Because the template goes through string.Format, any regex braces
 * added to it must be doubled.
 */
using System.Text;

namespace Obrinex.ApoIdentCommon.References
{
  public static class ReferenceSerialNumber
  {
    private const string SerialTemplate = @"^\d\d((0[1-9])|([1-4]\d)|(5[0-3])){0}-\d\d\d$";

    public static readonly string BLACK_SERIAL_PATTERN = string.Format(SerialTemplate, "B");
    public static readonly string WHITE_SERIAL_PATTERN = string.Format(SerialTemplate, "W");
    public static readonly string INSERT_WHITE_SERIAL_PATTERN = string.Format(SerialTemplate, "P");

    /// <summary>
    /// The localized text is inserted into the regex as it is, once when the class is initialized,
    /// so these patterns follow the catalog language at that moment.
    /// </summary>
    public static readonly string TRANSFLECTANCE_SERIAL_PATTERN = string.Format(@"^{0}-\d\d$", Unix.Catalog.GetString("Transflectance Insert"));
    public static readonly string EMPTY_SERIAL_PATTERN = string.Format(@"^{0}-\d\d$", Unix.Catalog.GetString("Empty"));
  }
}
