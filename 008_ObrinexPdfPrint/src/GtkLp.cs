/*
 * Shows the gtklp dialog in its -l mode and reads the first line it prints as lpr options. It then
 * starts lpr with those options, followed by each file name in double quotes. If the line is empty
 * or missing, nothing is printed, and lpr is started without waiting for it to finish.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Obrinex.PdfPrint;

public class GtkLp
{
    public static void PrintTo(string file_name)
    {
        // Wraps the single name in a one-element list so that both overloads go through the same
        // code.
        PrintTo(file_names: [file_name]);
    }

    public static void PrintTo(List<string> file_names)
    {
        string arguments = null;

        var zenity         = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName               = "gtklp",
                Arguments              = "-l",
                CreateNoWindow         = true,
                UseShellExecute        = false,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8
            }
        };

        zenity.Start();

        // Only the first output line is used, and it is read before WaitForExit so that gtklp's
        // redirected output is consumed while it runs.
        arguments = zenity.StandardOutput.ReadLine();
        zenity.WaitForExit();

        if (string.IsNullOrEmpty(arguments))
        {
            return;
        }

        Console.WriteLine($"lpr {arguments}");

        var lp = new Process();

        lp.StartInfo.FileName = "lpr";

        string concatenated = string.Empty;

        foreach (string file_name in file_names)
        {
            // For example, a.pdf and b c.pdf produce ` "a.pdf" "b c.pdf"`, so a name with spaces
            // stays a single lpr argument.
            concatenated += " " + '"' + file_name + '"';
        }

        lp.StartInfo.Arguments        = arguments + concatenated;
        lp.StartInfo.CreateNoWindow   = true;
        lp.StartInfo.UseShellExecute  = false;

        lp.Start();
    }
}
