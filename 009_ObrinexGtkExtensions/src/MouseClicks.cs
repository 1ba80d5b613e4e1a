/*
 * Mouse button numbers as GDK reports them: 1 left, 2 middle wheel, 3 right.
 */
namespace Obrinex.GtkExtensions
{
	public static class MouseClicks
	{
		public const int LEFT = 1;
		public const int RIGHT = 3;
		public const int MOUSE_WHEEL = 2;
	}
}
