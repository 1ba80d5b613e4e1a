/*
 * Image formats Bitmap.Save accepts; each name, lowercased, is the format passed to Gdk.
 */
namespace Obrinex.Common
{
	public enum ImageFileType
	{
		PNG,
	}
}
