/*
 * Signature for measuring text. SystemDrawingGraphicCompiler.MeasureGraphicsText matches it, so it
 * can serve as one.
 */
using System.Runtime.Versioning;

namespace Obrinex.GtkExtensions.Compiler
{
	public delegate GraphicsSize MeasureTextDelegate(GraphicsText text);
}
