/*
 * Normalizes a term for substance search. Null becomes empty. The text is lowercased with the
 * current culture and trimmed, separators are removed, and umlauts and ß are spelled out, so
 * "Ibu-Profen, 400" becomes "ibuprofen400".
 */
using System;

namespace Obrinex.ApoIdentCore.Misc
{
  public static class StringExtension
  {
    public static string xCleanForSubstanceSearch(this string text)
    {
      if (text == null)
        text = string.Empty;

      text = text.ToLower().Trim();
      text = text.Replace(" ", string.Empty);
      text = text.Replace(",", string.Empty);
      text = text.Replace(";", string.Empty);
      text = text.Replace("-", string.Empty);
      text = text.Replace(".", string.Empty);
      text = text.Replace("ä", "ae");
      text = text.Replace("ü", "ue");
      text = text.Replace("ö", "oe");
      text = text.Replace("ß", "ss");

      return text;
    }
  }
}
