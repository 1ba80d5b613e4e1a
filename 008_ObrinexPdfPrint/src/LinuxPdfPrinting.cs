/*
 * Builds an lpr process for PdfPrinting but does not start it. gtklp -l is run and waited on
 * first, and its first output line becomes the lpr options, followed by Document. If gtklp prints
 * nothing, the method returns null, and the base class then starts no print.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Obrinex.PdfPrint;

public class LinuxPdfPrinting : PdfPrinting
{
    protected LinuxPdfPrinting(string document) : base(document)
    {
    }

    protected override Process PrinterProcess()
    {
        var zenity         = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName               = "gtklp",
                Arguments              = $"-l",
                CreateNoWindow         = true,
                UseShellExecute        = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            }
        };

        zenity.Start();

        // The line is read before WaitForExit so that gtklp's redirected output is drained while
        // it runs.
        string arguments      = zenity.StandardOutput.ReadLine();
        zenity.WaitForExit();

        if (string.IsNullOrEmpty(arguments))
        {
            return null;
        }

        Console.WriteLine($"lpr {arguments}");

        var lp = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "lpr"
            }
        };

        string document       = Document;
        // Document already has surrounding quotes from the PdfPrinting constructor, so no quoting
        // is added here.
        lp.StartInfo.Arguments        = arguments + " " + document;
        lp.StartInfo.CreateNoWindow   = true;
        lp.StartInfo.UseShellExecute  = false;

        return lp;
    }

    /// <summary>
    /// PdfPrinting.Print reaches this class through this factory because the constructor is
    /// protected.
    /// </summary>
    public static PdfPrinting GetPrinter(string document)
    {
        return new LinuxPdfPrinting(document);
    }
}
