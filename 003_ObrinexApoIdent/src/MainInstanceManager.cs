using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;

namespace Obrinex.ApoIdent;

/// <summary>
/// Keeps ApoIdent to one running copy. The first copy listens on a named pipe; a later copy hands
/// its arguments over through it and ends.
/// </summary>
public static class MainInstanceManager
{
    private const string PIPE_NAME = "ApoIdent.MainInstance";

    private const int CONNECT_TIMEOUT_MS = 300;

    private static CancellationTokenSource pipe_server_cancel;

    /// <summary>
    /// True when another copy runs; it has then received args and passes them to its
    /// args_received. Otherwise this copy becomes the main instance and passes the arguments of
    /// later copies to args_received, on a background thread. A copy started with restart_arg
    /// (a restart under another user) gives the copy that started it up to five seconds to end.
    /// </summary>
    public static bool IsRunning(string[] args, string restart_arg, Action<string[]> args_received)
    {
        int attempts = args.Contains(restart_arg) ? 50 : 1;

        while (SendToMainInstance(args))
        {
            if (--attempts == 0)
            {
                return true;
            }

            Thread.Sleep(100);
        }

        StartPipeServer(args_received);
        return false;
    }

    /// <summary>
    /// Stops listening to later copies, so they start as main instance again.
    /// </summary>
    public static void StopPipeServer()
    {
        pipe_server_cancel?.Cancel();
    }

    /// <summary>
    /// Ends this instance at once, for a fatal error: stops the pipe server and shuts the
    /// application down without asking its windows.
    /// </summary>
    public static void ForceShutdown()
    {
        StopPipeServer();

        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            Dispatcher.UIThread.Post(() => desktop.Shutdown());
        }
    }

    /// <summary>
    /// Sends args to the main instance; false where none listens.
    /// </summary>
    private static bool SendToMainInstance(string[] args)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.Out);
            client.Connect(CONNECT_TIMEOUT_MS);

            using var writer = new StreamWriter(client);
            writer.Write(string.Join('\0', args));
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            // The main instance runs under another user.
            return true;
        }
        catch (Exception ex) when (ex is TimeoutException || ex is IOException)
        {
            return false;
        }
    }

    private static void StartPipeServer(Action<string[]> args_received)
    {
        pipe_server_cancel = new CancellationTokenSource();
        var token = pipe_server_cancel.Token;

        Task.Run(async () =>
        {
            var server = CreatePipeServer();

            try
            {
                while (true)
                {
                    await server.WaitForConnectionAsync(token);

                    // The next server listens before this connection is read, so a copy starting
                    // meanwhile is not lost.
                    await using var connected = server;
                    server = CreatePipeServer();

                    string message = await new StreamReader(connected).ReadToEndAsync(token);
                    args_received(message.Split('\0', StringSplitOptions.RemoveEmptyEntries));
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Later copies then start as main instance of their own.
                Console.WriteLine("Main instance pipe server stopped: {0}", ex.Message);
            }
            finally
            {
                server.Dispose();
            }
        });
    }

    private static NamedPipeServerStream CreatePipeServer()
    {
        return new NamedPipeServerStream(PIPE_NAME, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
    }
}
