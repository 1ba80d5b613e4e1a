// Part of the analysis servers' stand-in (see Program.cs): what both modules answer alike, the
// blocks of the protocol and the log of the requests served.
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using Obrinex.AnalysisModule.Identification;
using Obrinex.Common.IO;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.IO;

namespace AnalysisServer
{
    public abstract class Module
    {
        protected Module(string name, string data_dir)
        {
            Name = name;
            DataDir = data_dir;
            ServerInfo = DataSerializer.Read<AnalysisServerInfo>(Path.Combine(data_dir, "server_info.xml"));
            Version version = typeof(Module).Assembly.GetName().Version;
            ServerInfo.Version.ShortAssemblyVersion = version.Major + "." + version.Minor;
        }

        public string Name { get; }

        public AnalysisServerInfo ServerInfo { get; }

        public string DeviceSerialNumber { get; private set; }

        protected string DataDir { get; }

        public void Handle(string method, BinaryReader reader, BinaryWriter writer)
        {
            switch (method)
            {
                case "GetServerInfo":
                    WriteXml(writer, ServerInfo);
                    break;
                case "RegisterDevice":
                    DeviceSerialNumber = ReadText(reader);
                    Log("Device {0} registered", DeviceSerialNumber);
                    break;
                case "GetLicense":
                    WriteBlock(writer, File.ReadAllBytes(Path.Combine(DataDir, "license.txt")));
                    break;
                case "DiscardResults":
                    // No result is kept between requests.
                    break;
                case "GetLogFiles":
                    writer.Write(1);
                    WriteText(writer, Name.Replace(' ', '_').ToLowerInvariant() + ".log");
                    lock (log)
                    {
                        WriteText(writer, log.ToString());
                    }
                    break;
                default:
                    HandleAnalysis(method, reader, writer);
                    break;
            }
        }

        public void Log(string format, params object[] args)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + string.Format(format, args);
            lock (log)
            {
                log.AppendLine(line);
            }

            Console.WriteLine("{0}: {1}", Name, line);
        }

        /// <summary>
        /// The requests of the model data, the analysis and the documents.
        /// </summary>
        protected abstract void HandleAnalysis(string method, BinaryReader reader, BinaryWriter writer);

        protected static Spectrum ReadSpectrum(BinaryReader reader)
        {
            return CSV.Read(new MemoryStream(ReadBlock(reader)));
        }

        protected static byte[] ReadBlock(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            return length < 0 ? null : reader.ReadBytes(length);
        }

        protected static string ReadText(BinaryReader reader)
        {
            byte[] block = ReadBlock(reader);
            return block == null ? null : Encoding.UTF8.GetString(block);
        }

        protected static void WriteBlock(BinaryWriter writer, byte[] block)
        {
            writer.Write(block?.Length ?? -1);
            if (block != null)
            {
                writer.Write(block);
            }
        }

        protected static void WriteText(BinaryWriter writer, string text)
        {
            WriteBlock(writer, Encoding.UTF8.GetBytes(text));
        }

        protected static void WriteXml<T>(BinaryWriter writer, T data)
        {
            var stream = new MemoryStream();
            new DataContractSerializer(typeof(T)).WriteObject(stream, data);
            WriteBlock(writer, stream.ToArray());
        }

        /// <summary>
        /// The value of the data set at x, linear between its points (X ascending) and its first
        /// or last value outside them.
        /// </summary>
        protected static double Interpolate(DataSet data, double x)
        {
            int index = Array.BinarySearch(data.X, x);
            if (index >= 0)
            {
                return data.Y[index];
            }

            index = ~index;
            if (index == 0)
            {
                return data.Y[0];
            }

            if (index == data.Count)
            {
                return data.Y[data.Count - 1];
            }

            double fraction = (x - data.X[index - 1]) / (data.X[index] - data.X[index - 1]);
            return data.Y[index - 1] + fraction * (data.Y[index] - data.Y[index - 1]);
        }

        private readonly StringBuilder log = new StringBuilder();
    }
}
