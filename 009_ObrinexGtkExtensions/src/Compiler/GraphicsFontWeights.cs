/*
 * Two font weights. The System.Drawing compiler maps Bold to FontStyle.Bold and anything else to
 * Regular.
 */
using System.Runtime.Versioning;

namespace Obrinex.GtkExtensions.Compiler
{
	public enum GraphicsFontWeights
	{
		Normal,
		Bold
	}


}
