/*
 * Runs the analysis server as a separate dotnet process that serves the ident and quantifier
 * modules on two free loopback ports, and waits for its readiness line. Point aims a module's
 * settings at localhost and one of those ports, and Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApoIdentCore.Tests
{
  /// <summary>
  /// The analysis servers' stand-in (stubs/AnalysisServer) as its own process, both modules on
  /// free ports of this machine; Point aims a module's settings at it.
  /// </summary>
  public sealed class AnalysisServerProcess : IDisposable
  {
    public AnalysisServerProcess()
    {
      IdentPort = FreePort();
      QuantifierPort = FreePort();
      var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
      info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "AnalysisServer.dll"));
      info.ArgumentList.Add("ident");
      info.ArgumentList.Add(IdentPort.ToString());
      info.ArgumentList.Add("quantifier");
      info.ArgumentList.Add(QuantifierPort.ToString());
      process = Process.Start(info);
      // The handlers run on reader threads, hence the lock around Output.
      process.OutputDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
      process.ErrorDataReceived += (s, e) => { lock (Output) Output.AppendLine(e.Data); };
      process.BeginOutputReadLine();
      process.BeginErrorReadLine();
      // Polls up to 300 times every 100 ms, about 30 s, for the quantifier's ready line; on
      // timeout the constructor returns without error.
      for (int i = 0; i < 300 && !Output.ToString().Contains("Quantifier module listening"); i++)
        Thread.Sleep(100);
    }

    public int IdentPort { get; }

    public int QuantifierPort { get; }

    public StringBuilder Output { get; } = new StringBuilder();

    public void Point(RemoteSettings settings, int port)
    {
      settings.ModuleLocation = RemoteModuleLocationTypes.Custom;
      settings.Url = "localhost";
      settings.TcpPort = port;
    }

    public void Dispose()
    {
      process.Kill();
      process.Dispose();
    }

    static int FreePort()
    {
      // Port 0 lets the system pick a free port, which is released again before the server binds
      // it.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    readonly Process process;
  }
}
