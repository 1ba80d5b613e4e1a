// Stand-in for Xwt.Drawing.ImageFormat (the Xwt toolkit is not served): the pixel format a
// built image gets; Cairo's ARGB32 is the one the plot engine asks for.
namespace Xwt.Drawing
{
	public enum ImageFormat
	{
		ARGB32,
	}
}
