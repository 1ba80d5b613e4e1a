/*
 * Shared color constants as 0xRRGGBB integers, used for the int color arguments of layout calls
 * such as SetFont and AddRectangle; Black is zero.
 */
namespace Obrinex.PdfLib
{
  /// <summary>
  /// Represents several color values
  /// </summary>
  public static class PdfColors
  {

    #region Members

    public static readonly int ObrinexRed = 0xd12023;
    public static readonly int Black = 0;
    public static readonly int Blue = 0x0000ff;
    public static readonly int DarkGreen = 0x008000;
    public static readonly int Green = 0x00ff00;
    public static readonly int Gray = 0x808080;
    public static readonly int WhiteSmoke = 0xf1f1f1;
    public static readonly int Silver = 0xc1c1c1;
    public static readonly int Whisper = 0xe9e9e9;
    public static readonly int Nobel = 0x9a9a9a;
    public static readonly int LightGray = 0xd5d5d5;
    public static readonly int Red = 0xff0000;
    public static readonly int White = 0xffffff;
    /// <summary>
    /// Minus one lies outside the 24-bit range of the other values; PdfTableStringCell uses it as
    /// its default background.
    /// </summary>
    public static readonly int Transparence = -1;

    #endregion
  }
}
