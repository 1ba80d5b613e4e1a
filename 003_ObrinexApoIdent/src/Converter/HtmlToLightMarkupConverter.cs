using Avalonia.Data.Converters;
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;

namespace Obrinex.ApoIdent.Converter;
public class HtmlToLightMarkupConverter : IValueConverter
{
  public static readonly HtmlToLightMarkupConverter Instance = new();

  public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
  {
    if (value is string s)
      return ConvertHtml(s);
    return string.Empty;
  }

  public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    => throw new NotSupportedException();

  /// <summary>
  /// The order matters: line breaks and links are turned into markup before tag stripping removes
  /// everything else.
  /// </summary>
  private string ConvertHtml(string html)
  {
    if (string.IsNullOrWhiteSpace(html))
      return string.Empty;

    // 1) HTML-Entities decodieren
    string s = WebUtility.HtmlDecode(html);

    // 2) Zeilenumbrüche -> \n
    s = Regex.Replace(s, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
    s = Regex.Replace(s, @"</p\s*>", "\n\n", RegexOptions.IgnoreCase);
    s = Regex.Replace(s, @"<p(\s[^>]*)?>", "", RegexOptions.IgnoreCase);

    // 3) Links [text](url) muss vor anderen Inline-Tags behandelt werden
    s = Regex.Replace(s,
        @"<a\b[^>]*\bhref\s*=\s*[""']?(https?://[^'""\s>]+)[""']?[^>]*>(.*?)</a\s*>",
        m =>
        {
          var url = m.Groups[1].Value;
          var textRaw = StripTags(m.Groups[2].Value); // remove nested tags
          var text = WebUtility.HtmlDecode(textRaw);
          return $"[{text}]({url})";
        },
        RegexOptions.IgnoreCase | RegexOptions.Singleline);

    // 4) Fett / Italic / Durchgestrichen / Code
    s = RegexReplaceKeepInner(s, @"<(strong|b)\b[^>]*>(.*?)</\s*\1\s*>", m => "**" + InnerText(m) + "**");
    s = RegexReplaceKeepInner(s, @"<(em|i)\b[^>]*>(.*?)</\s*\1\s*>", m => "*" + InnerText(m) + "*");
    s = RegexReplaceKeepInner(s, @"<(del|s|strike)\b[^>]*>(.*?)</\s*\1\s*>", m => "~~" + InnerText(m) + "~~");

    // Inline Code: `<code>`...</code> -> `...`
    s = Regex.Replace(s, @"<code\b[^>]*>(.*?)</code\s*>", m =>
    {
      var codeRaw = StripTags(m.Groups[1].Value);
      var code = WebUtility.HtmlDecode(codeRaw);
      // Backticks in Code escapen
      code = code.Replace("`", "`\u200B"); // zero-width space to avoid accidental backticks
      return "`" + code + "`";
    }, RegexOptions.IgnoreCase | RegexOptions.Singleline);

    // 5) Alle verbleibenden tags entfernen
    s = StripTags(s);

    // 6) Entities dekodieren (post-strip)
    s = WebUtility.HtmlDecode(s);

    // 7) Whitespace normalisieren und überflüssige Zeilenumbrüche reduzieren
    s = NormalizeNewlines(s);
    // Runs of three or more line breaks become one blank line, keeping paragraph gaps from p tags.
    s = CollapseExcessBlankLines(s);

    return s.Trim();
  }

  private string InnerText(Match m)
  {
    // m.Groups[2].Value contains inner HTML fragment
    var raw = m.Groups[2].Value;
    // remove inner tags, decode entities, return text
    var stripped = StripTags(raw);
    return WebUtility.HtmlDecode(stripped);
  }

  /// <summary>
  /// Removes anything between angle brackets, so a lone "&lt;" followed later by "&gt;" also drops
  /// the text between them.
  /// </summary>
  private string StripTags(string input)
  {
    // Remove remaining tags
    return Regex.Replace(input, @"<[^>]+>", string.Empty, RegexOptions.Singleline);
  }

  private string NormalizeNewlines(string input)
  {
    // Ensure consistent newlines
    return input.Replace("\r\n", "\n").Replace("\r", "\n");
  }

  private string CollapseExcessBlankLines(string input)
  {
    // Reduce multiple blank lines to maximal two (so paragraphs are ok, but nothing crazy)
    return Regex.Replace(input, @"\n{3,}", "\n\n");
  }

  private string RegexReplaceKeepInner(string input, string pattern, Func<Match, string> repl)
  {
    var regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
    return regex.Replace(input, new MatchEvaluator(m => repl(m)));
  }
}
