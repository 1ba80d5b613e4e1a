/*
 * Checks that every help PDF the program opens by name exists under Resources/Pdfs for each of
 * four languages. A fake xdg-open script is put first on PATH and appends each path it receives to
 * a log. The logged paths are then compared with the expected set once all have arrived.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.Common.I18n;

namespace ApoIdent.Tests
{
  /// <summary>
  /// The help PDFs that the code opens by name are found in every language and handed to
  /// xdg-open (here a script that writes down its argument).
  /// </summary>
  public class BundledPdfTests
  {
    [Fact]
    public void EveryHelpPdfIsBundledForEachLanguageAndHandedToXdgOpen()
    {
      string[] names = { "manual.pdf", "combined_manual.pdf", "cannabis_manual.pdf", "orderform.pdf", "printer_manual.pdf",
        "result_list.pdf", "misidentification_liquids.pdf", "misidentification_solids.pdf", "error_black_reference.pdf",
        "error_white_reference.pdf", "error_transflectance_reference.pdf" };
      string[] languages = { "C", "de", "en", "pt" };
      string bin = Directory.CreateTempSubdirectory("apoident-xdg-open-").FullName;
      string log = Path.Combine(bin, "log");
      // The script appends its first argument as one line per opened file, so the log should end
      // with 11 × 4 = 44 lines.
      File.WriteAllText(Path.Combine(bin, "xdg-open"), $"#!/bin/sh\necho \"$1\" >> {log}\n");
      File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
      string path = Environment.GetEnvironmentVariable("PATH");
      // Prepending the folder makes this script shadow any installed xdg-open; the finally block
      // restores PATH and the language even if opening throws.
      Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
      try
      {
        foreach (string language in languages)
        {
          CatalogLocale.SetEnvironmentLanguage(language);
          var file_system = new ApoIdentFileSystem(false, bin);
          foreach (string name in names)
            file_system.OpenPdf(name);
        }
      }
      finally
      {
        Environment.SetEnvironmentVariable("PATH", path);
        CatalogLocale.SetEnvironmentLanguage(null);
      }

      // Waits up to 100 × 100 ms, about 10 s, for the log to reach all 44 lines before reading it.
      for (int i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < names.Length * languages.Length); i++)
        Thread.Sleep(100);
      // Paths are compared relative to the test output folder, and both sides are sorted, so the
      // order of opening does not matter.
      var opened = File.ReadAllLines(log).Select(line => Path.GetRelativePath(AppContext.BaseDirectory, line));
      Assert.Equal(languages.SelectMany(l => names.Select(n => Path.Combine("Resources", "Pdfs", l, n))).Order(), opened.Order());
      Directory.Delete(bin, true);
    }
  }
}
