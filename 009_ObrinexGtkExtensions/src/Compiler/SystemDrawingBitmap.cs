using System.IO;
using System.Runtime.Versioning;
using Obrinex.Common;

namespace Obrinex.GtkExtensions.Compiler
{
	/// <summary>
	/// Hands an Obrinex.Common.Bitmap on to System.Drawing (Windows only) for SystemDrawingGraphicCompiler.
	/// </summary>
	[SupportedOSPlatform("windows")]
	static class SystemDrawingBitmap
	{
		public static System.Drawing.Bitmap ToSystemDrawingBitmap(this Bitmap bitmap)
		{
			var stream = new MemoryStream();
			bitmap.Save(stream, ImageFileType.PNG);
			stream.Position = 0;
			return new System.Drawing.Bitmap(stream);
		}
	}
}
