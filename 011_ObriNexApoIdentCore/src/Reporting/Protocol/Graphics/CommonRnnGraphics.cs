namespace Obrinex.ApoIdentCore.Reporting.Protocol.Graphics;

/// <summary>
/// A library-match identification has no back-projection, so its report shows the absorbance plot
/// alone, laid out as for a cannabis classification.
/// </summary>
public class CommonRnnGraphics : CommonCannabisGraphics
{
}
