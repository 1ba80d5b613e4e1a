// Stand-in for Xwt.Toolkit (the Xwt toolkit is not served): hands out the Gtk backend object
// behind a frontend image, which is all the plot engine asks of it.
using Xwt.Drawing;

namespace Xwt
{
	public static class Toolkit
	{
		/// <summary>
		/// The backend of a BitmapImage is a Xwt.GtkBackend.GtkImage; other objects have none.
		/// </summary>
		public static object GetBackend (object frontend)
		{
			return (frontend as BitmapImage)?.Backend;
		}
	}
}
