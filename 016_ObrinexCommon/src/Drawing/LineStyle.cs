namespace Obrinex.Common
{
	/// <summary>
	/// How a line is stroked; DrawingContext.GetDashing gives the dash pattern.
	/// </summary>
	public enum LineStyle
	{
		SOLID,
		DASHED,
	}
}
