/*
 * Names a fixed set of colours, numbered in order from Black as 0 to Transparent as 5.
 */
using System.Runtime.Versioning;

namespace Obrinex.GtkExtensions.Compiler
{
	public enum GraphicsColors
	{
		Black,
		Blue,
		Green,
		Red,
		White,
		Transparent,

	}
}
