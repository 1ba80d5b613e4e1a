/*
 * Single-method contract for objects that draw using PdfArgs and return a bool.
 */
namespace Obrinex.ApoIdentCore.Reporting.Protocol
{
    public interface IDraw
    {
        bool Draw(PdfArgs args);
    }
}
