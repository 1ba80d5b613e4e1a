/*
 * Merges PDF files by importing every page of each input, in order, into one new document, and
 * opens a PDF in an external viewer, optionally at a named destination. With a destination, Linux
 * tries evince, then acroread, then a file URI with a fragment. Windows tries the 32-bit and then
 * the 64-bit Acrobat path from the registry and finally falls back to a shell open. Any other
 * operating system throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Obrinex.Unix;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Obrinex.PdfLib
{
    public static class Pdf
    {
        public static void AppendPdfFile(string file_name, string file_to_append)
        {
            // file_name is both the first input and the output, so its own pages come first; Save
            // runs only after every input has been read and closed.
            AppendPdfFiles(new[] { file_name, file_to_append }, file_name);
        }


        public static void AppendPdfFiles(IEnumerable<string> input_files, string output_file)
        {
            PdfDocument out_document = new PdfDocument();

            foreach (string input_file in input_files)
            {
                // Import mode is what allows these pages to be added to another document; each
                // input is disposed as soon as its pages are copied.
                using (PdfDocument input_document = PdfReader.Open(input_file, PdfDocumentOpenMode.Import))
                {
                    _CopyPages(input_document, out_document);
                }

            }

            // If there are no inputs or no pages, nothing is written and output_file is left as it
            // was.
            if (out_document.PageCount > 0)
                out_document.Save(output_file);
        }


        static void _CopyPages(PdfDocument from_document, PdfDocument to_document)
        {
            for (int idx = 0; idx < from_document.PageCount; idx++)
            {
                to_document.AddPage(from_document.Pages[idx]);
            }
        }


        public static void Open(string uri, string destination)
        {
            Console.WriteLine("Open document {0} -> {1}", uri, destination);

            // A relative path is resolved against the current working directory, so viewers always
            // receive an absolute path.
            string full_path = Path.GetFullPath(uri);

            // A null or empty destination skips all viewer-specific handling and works on any
            // operating system.
            if (string.IsNullOrEmpty(destination))
            {
                // just open the file
                Obrinex.Unix.Process.OpenUri(full_path);
            }
            else
            {
                // open the file and jump to the given destination

                full_path = "\"" + full_path + "\"";
                // Quotes inside the destination are removed so that the added ones delimit one
                // argument, e.g. my"dest becomes "mydest".
                destination = "\"" + destination.Replace("\"", string.Empty) + "\"";

                // evince and acroread get the named destination as an argument; any other viewer
                // gets it as the fragment of the file URI.
                if (OperatingSystem.IsLinux())
                {
                    if (File.Exists("/usr/bin/evince"))
                    {
                        System.Diagnostics.Process.Start("evince", full_path + " -n " + destination);
                    }
                    else if (File.Exists("/usr/bin/acroread"))
                    {
                        System.Diagnostics.Process.Start("acroread", "/a nameddest=" + destination + " " + full_path);
                    }
                    else
                    {
                        Obrinex.Unix.Process.OpenUri(new Uri(Path.GetFullPath(uri)).AbsoluteUri + "#" + destination.Trim('"'));
                    }
                }
                else if (OperatingSystem.IsWindows())
                {
                    StartAdobeReader(full_path, destination);
                }
                else
                {
                    throw new NotSupportedException("Unsopported operating system.");
                }
            }
        }


        public static void Open(string file_path)
        {
            Open(file_path, string.Empty);
        }


        // Alternate method to start Adobe.
        // It may be that some machines doesn't have adobe installed and in registry or some users installed to different location with custom settings.
        [System.Runtime.Versioning.SupportedOSPlatform("windows")]
        static void StartAdobeReader(string file_path, string destination)
        {
            // Declared outside the try so that both attempts reuse one variable.
            Microsoft.Win32.RegistryKey reg_key = null;

            try
            {
                // If any key in this chain is missing, OpenSubKey returns null and the next member
                // call throws, which moves control to the next attempt.
                reg_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("App Paths").OpenSubKey("AcroRd32.exe");
                Console.WriteLine("Try to start Adobe 32 bit with key {0}...", (reg_key == null) ? "Not Found" : reg_key.GetValue(string.Empty).ToString());
                // The key's default value is taken as the executable path; the arguments are the
                // named destination followed by the quoted file.
                StartProcess(reg_key.GetValue(string.Empty).ToString(), "/a nameddest=" + destination + " " + file_path);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Start Adobe 32 bit failed: {0}", ex.Message);
                try
                {
                    reg_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("App Paths").OpenSubKey("Acrobat.exe");
                    Console.WriteLine("Try to start Adobe 64 bit with key {0}...", (reg_key == null) ? "Not Found" : reg_key.GetValue(string.Empty).ToString());
                    StartProcess(reg_key.GetValue(string.Empty).ToString(), "/a nameddest=" + destination + " " + file_path);
                }
                catch (Exception ex2)
                {
                    Console.WriteLine("Start Adobe 64 bit failed: {0}", ex2.Message);
                    Console.WriteLine("Open pdf without Acrobat Reader...");
                    // Last resort opens the file with its associated application, without the
                    // destination; an exception here reaches the caller.
                    StartProcess(file_path);
                }
            }
        }


        static void StartProcess(string file_path, string destination = "")
        {
            // UseShellExecute lets a document path, not only an executable, be started; the second
            // parameter is passed as command-line arguments.
            System.Diagnostics.Process.Start(new ProcessStartInfo(file_path, destination) { UseShellExecute = true });
        }
    }
}
