namespace Obrinex.Common
{
	/// <summary>
	/// Style word of a font; its name is understood by Font.FromName ("arial BOLD 12").
	/// </summary>
	public enum FontStyle
	{
		NORMAL,
		BOLD,
		ITALIC,
	}
}
