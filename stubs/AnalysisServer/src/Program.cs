// Stand-in for the two analysis servers, the ident module (identification, default port 8293) and
// the quantifier module (quantification, default port 8294), which are outside programs. It speaks
// the protocol described at the top of 011's Remoting/RemoteManager.cs and serves the model data in
// data/ beside it: the ident module ranks the received spectrum against reference spectra, the
// quantifier module predicts contents with regression vectors.
//
//   AnalysisServer [ident [port]] [quantifier [port]]     (no argument: both, on their default ports)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AnalysisServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string data_dir = Path.Combine(AppContext.BaseDirectory, "data");
            var modules = new List<(Module module, int port)>();
            for (int i = 0; i < args.Length; i++)
            {
                string name = args[i];
                int port = 0;
                if (i + 1 < args.Length && int.TryParse(args[i + 1], out port))
                {
                    i++;
                }

                if (name == "ident")
                {
                    modules.Add((new IdentModule(Path.Combine(data_dir, "ident")), port == 0 ? 8293 : port));
                }
                else if (name == "quantifier")
                {
                    modules.Add((new QuantifierModule(Path.Combine(data_dir, "quantifier")), port == 0 ? 8294 : port));
                }
                else
                {
                    Console.Error.WriteLine("Usage: AnalysisServer [ident [port]] [quantifier [port]]");
                    Environment.Exit(2);
                }
            }

            if (modules.Count == 0)
            {
                modules.Add((new IdentModule(Path.Combine(data_dir, "ident")), 8293));
                modules.Add((new QuantifierModule(Path.Combine(data_dir, "quantifier")), 8294));
            }

            var listeners = new List<Task>();
            foreach ((Module module, int port) in modules)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                Console.WriteLine("{0} listening on localhost:{1}", module.Name, port);
                listeners.Add(Task.Run(() => Serve(listener, module)));
            }

            Task.WaitAll(listeners.ToArray());
        }

        private static void Serve(TcpListener listener, Module module)
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Answer(client, module)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// One request: its line, its blocks, then OK and the reply, or ERROR and the message.
        /// A connection closed without a request (a check whether the server runs) is accepted.
        /// </summary>
        private static void Answer(TcpClient client, Module module)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new BinaryReader(stream);
                var writer = new BinaryWriter(stream);
                string line = ReadLine(reader);
                if (line == null)
                {
                    return;
                }

                string method = line.Split(' ')[0];
                var reply = new MemoryStream();
                try
                {
                    module.Handle(method, reader, new BinaryWriter(reply));
                    module.Log("{0}: OK", line);
                    writer.Write(Encoding.UTF8.GetBytes("OK\n"));
                    writer.Write(reply.ToArray());
                }
                catch (Exception e)
                {
                    module.Log("{0}: ERROR {1}", line, e.Message);
                    writer.Write(Encoding.UTF8.GetBytes("ERROR " + e.Message.Replace('\n', ' ') + "\n"));
                }

                writer.Flush();
            }
        }

        private static string ReadLine(BinaryReader reader)
        {
            var line = new List<byte>();
            try
            {
                for (byte b = reader.ReadByte(); b != '\n'; b = reader.ReadByte())
                {
                    line.Add(b);
                }
            }
            catch (EndOfStreamException)
            {
                return null;
            }

            return Encoding.UTF8.GetString(line.ToArray());
        }
    }
}
