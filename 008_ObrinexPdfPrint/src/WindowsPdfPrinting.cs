/*
 * Builds an unstarted process that runs the SumatraPDF.exe found next to the assembly returned by
 * GetCallingAssembly. The process opens the quoted Document with a print dialog and exits when
 * done. PdfPrinting.Print starts it.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Obrinex.PdfPrint;

public class WindowsPdfPrinting : PdfPrinting
{
    protected WindowsPdfPrinting(string document) : base(document)
    {
    }

    protected override Process PrinterProcess()
    {
        string path = Assembly.GetCallingAssembly().Location;
        path = Directory.GetParent(path).FullName;
        path = Path.Combine(path, "SumatraPDF.exe");

        var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName               = path,
                Arguments              = Document
            }
        };

        // The flags are appended after the document, so the arguments read "doc" -print-dialog
        // -exit-when-done.
        process.StartInfo.Arguments       += " -print-dialog -exit-when-done";
        process.StartInfo.CreateNoWindow   = true;
        process.StartInfo.UseShellExecute  = false;

        return process;
    }

    public static PdfPrinting GetPrinter(string document)
    {
        return new WindowsPdfPrinting(document);
    }
}
