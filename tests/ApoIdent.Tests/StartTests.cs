/*
 * Starts the built program as a separate dotnet process, with HOME, the XDG config and cache
 * folders and TMPDIR all inside one temporary home. It then watches the program from outside: its
 * merged output, its log and configuration files, and its window, found and closed through
 * xdotool. Start registers every process so that Dispose can kill any still running and then
 * delete the home. Each test waits for the window or for a start-up message before acting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace ApoIdent.Tests
{
  /// <summary>
  /// Starts ApoIdent (003) as its own process with a fresh home; needs a display (xvfb-run) and
  /// xdotool.
  /// </summary>
  public sealed class StartTests : IDisposable
  {
    const string TITLE = "NextStep Apo-Ident";

    /// <summary>
    /// Each test instance gets a fresh home, so configuration written by one test does not reach
    /// another.
    /// </summary>
    readonly string home = Directory.CreateTempSubdirectory("apoident-tests-").FullName;

    [Fact]
    public void StartOpensTheMainWindowLogsToTheConfigurationDirectoryAndEndsWhenClosed()
    {
      var (process, output) = Start();
      // An empty id means no window appeared within the wait, and the output is attached to the
      // assertion to show why.
      string window = WaitForWindow(process);
      Assert.False(string.IsNullOrEmpty(window), "No window: " + Text(output));

      // Start-up ends with the main window shown; closing it before would close it under start-up.
      for (int i = 0; i < 1200 && !Text(output).Contains("Main window created"); i++)
        Thread.Sleep(100);
      // The configuration folder follows from XDG_CONFIG_HOME set in Start, so the log lands
      // inside the temporary home.
      string log = Path.Combine(home, "config", "Apo-Ident", "3.0.0.0", "log.txt");
      Assert.Contains("End AppControl", File.ReadAllText(log));

      // Retries the close up to 30 times, waiting 2 s each, until the process has exited; the
      // search output can hold several ids, one per line, and only the first is closed.
      for (int i = 0; i < 30 && !process.HasExited; i++)
      {
        Xdotool("windowclose", window.Split('\n')[0]);
        process.WaitForExit(2000);
      }
      Assert.True(process.HasExited, "Still running: " + Text(output));
      Assert.True(process.ExitCode == 0, Text(output));
    }

    [Fact]
    public void SecondStartHandsOverToTheRunningOneAndEnds()
    {
      var (first, output) = Start();
      Assert.False(string.IsNullOrEmpty(WaitForWindow(first)), "No window: " + Text(output));

      // The second instance is expected to exit on its own with code 0 within 30 s while the first
      // keeps running.
      var (second, _) = Start();
      Assert.True(second.WaitForExit(30000));
      Assert.Equal(0, second.ExitCode);
      Assert.False(first.HasExited);
    }

    [Fact]
    public void FirstStartTakesOverTheConfigurationOfTheOlderVersion()
    {
      // A configuration in the older folder layout is written before the first start and is
      // expected to be copied into the current folder.
      string old_dir = Directory.CreateDirectory(Path.Combine(home, "config", "quickstep", "2.0.0.0")).FullName;
      File.WriteAllText(Path.Combine(old_dir, "ApoIdent.config.xml"), "<ApoIdentConfig/>");

      var (process, output) = Start();
      for (int i = 0; i < 1200 && !Text(output).Contains("Main window created"); i++)
        Thread.Sleep(100);

      Assert.True(File.Exists(Path.Combine(home, "config", "Apo-Ident", "3.0.0.0", "ApoIdent.config.xml")), Text(output));
    }

    [Fact]
    public void StartWithoutLanguageSettingsOpensTheMainWindow()
    {
      // Without LANGUAGE and LANG the language comes from the current culture, here the invariant one.
      var (process, output) = Start("LANGUAGE", "LANG", "LC_ALL");
      Assert.False(string.IsNullOrEmpty(WaitForWindow(process)), "No window: " + Text(output));
    }

    (Process, StringBuilder) Start(params string[] unset)
    {
      var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
      info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ApoIdent.dll"));
      info.Environment["HOME"] = home;
      info.Environment["XDG_CONFIG_HOME"] = Path.Combine(home, "config");
      info.Environment["XDG_CACHE_HOME"] = Path.Combine(home, "cache");
      info.Environment["TMPDIR"] = home;
      foreach (string name in unset)
        info.Environment.Remove(name);
      var process = Process.Start(info);
      var output = new StringBuilder();
      // The handlers run on threads other than the test's, so the builder is locked here and in
      // Text.
      process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
      process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
      process.BeginOutputReadLine();
      process.BeginErrorReadLine();
      processes.Add(process);
      return (process, output);
    }

    static string Text(StringBuilder output)
    {
      lock (output)
        return output.ToString();
    }

    static string WaitForWindow(Process process)
    {
      string window = null;
      // Polls for up to 600 × 100 ms, about a minute, and stops early once a window id is found or
      // the process has ended.
      for (int i = 0; i < 600 && string.IsNullOrEmpty(window) && !process.HasExited; i++)
      {
        Thread.Sleep(100);
        // By its name alone: the main window has no _NET_WM_PID, and xdotool joins --pid and
        // --name with "or", which also finds the hidden GTK client leader window of the process.
        window = Xdotool("search", "--name", "^" + TITLE + "$");
      }
      return window;
    }

    static string Xdotool(params string[] args)
    {
      var info = new ProcessStartInfo("xdotool") { RedirectStandardOutput = true, RedirectStandardError = true };
      foreach (string arg in args)
        info.ArgumentList.Add(arg);
      using var process = Process.Start(info);
      // Reads all output before WaitForExit, so a full output pipe cannot block the child.
      string output = process.StandardOutput.ReadToEnd().Trim();
      process.WaitForExit();
      return output;
    }

    readonly System.Collections.Generic.List<Process> processes = new();

    public void Dispose()
    {
      foreach (var process in processes)
      {
        if (!process.HasExited)
          process.Kill(true);
        process.WaitForExit();
        process.Dispose();
      }
      Directory.Delete(home, true);
    }
  }
}
