/*
 * Holds one text piece to print: its horizontal position, width limit, font, entry and column
 * types, and the text itself.
 */
using Obrinex.GuiExtensions.GuiDescrptions;

namespace Obrinex.ApoIdentCore.Reporting
{
  public class PrintableTextEntry
  {
    public double XPosition { get; set; }
    public double MaxWidth { get; set; }
    public Font Font { get; set; }
    public PrintableEntryType TextType { get; set; } = PrintableEntryType.Empty;
    public PrintableEntryType ColumnType { get; set; } = PrintableEntryType.Empty;
    public string Text { get; set; } = string.Empty;
  }
}
