/*
 * Picks a printer subclass from Environment.OSVersion.Platform, quotes the document path, gets a
 * configured process from the subclass and starts it. Windows NT and CE use WindowsPdfPrinting,
 * Unix uses LinuxPdfPrinting, and any other platform throws.
 */
using System;
using System.Diagnostics;
using Obrinex.Unix;
using Process = System.Diagnostics.Process;

namespace Obrinex.PdfPrint;

public abstract class PdfPrinting
{
    protected string Document { get; set; }

    protected abstract Process PrinterProcess();

    /// <summary>
    /// A quote is added only on a side that lacks one. For example, a.pdf becomes "a.pdf", and
    /// "a.pdf becomes "a.pdf".
    /// </summary>
    protected PdfPrinting(string document)
    {
        if (!document.StartsWith('"'))
        {
            document = "\"" + document;
        }

        if (!document.EndsWith('"'))
        {
            document = document + '"';
        }

        Document  = document;
    }

    private void Print()
    {
        Process printer_process = PrinterProcess();
        // If the subclass returns a null process, nothing is started and no error is raised.
        printer_process?.Start();
    }

    public static void Print(string document)
    {
        // Null or empty input returns before the platform check, so the constructor never receives
        // it.
        if (string.IsNullOrEmpty(document))
        {
            return;
        }

        PdfPrinting printing;

        switch (Environment.OSVersion.Platform)
        {
            case PlatformID.Win32NT:
            case PlatformID.WinCE:
                printing = WindowsPdfPrinting.GetPrinter(document);
                break;

            case PlatformID.Unix:
                printing = LinuxPdfPrinting.GetPrinter(document);
                break;

            default:
                throw new Exception(Catalog.GetString("The printing for this operating system is not supported."));
        }

        printing.Print();
    }
}
