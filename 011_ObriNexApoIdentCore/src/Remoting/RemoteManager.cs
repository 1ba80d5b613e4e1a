using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Process = System.Diagnostics.Process;

using Obrinex.Unix;
using Obrinex.Common.IO;
using Obrinex.Common.RegistryManagement;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.IO;
using Obrinex.SGS;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Authentication;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.Identification.Result;
using Obrinex.AnalysisModule.PlsStructure;
using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.AnalysisModule.Quantification;
using Obrinex.AnalysisModule.Remoting;

using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.IO;

namespace Obrinex.ApoIdentCore.Remoting
{
    // Protocol between RemoteManager and an analysis server (ident module, quantifier module)
    //
    // Each request opens its own TCP connection to RemoteAddress:RemotePort of the settings of its
    // analysis type (a local module: localhost, port 8293 ident module, 8294 quantifier module).
    // The client sends a request line "<Method> <AnalysisType>\n" (UTF-8; Method is the name of
    // the IRemoteManager member, AnalysisType "Identification" or "Quantification"), then the
    // request blocks of the method. The server answers with a status line "OK\n" or
    // "ERROR <message>\n", after OK with the reply of the method, and closes the connection.
    // A block is a length (32-bit signed integer, little endian) and that many bytes; length -1
    // is null. A count is a 32-bit signed integer, little endian. Texts are UTF-8; objects are
    // DataContractSerializer XML (Obrinex.Common.IO.DataSerializer); a spectrum is the file text
    // of Obrinex.Spectroscopy.IO.CSV; documents and log files are their bytes as they are.
    //
    //   method                     request blocks                      reply
    //   GetServerInfo              -                                   AnalysisServerInfo
    //   RegisterDevice             device serial number                -
    //   LoadModelData              -                                   count n, then n model classes:
    //                                                                  Identification: its AccessDatabaseType
    //                                                                  name (text), IdentModelClass;
    //                                                                  Quantification: PlsnApplication
    //   UpdateAuthentificationSet  model class id (or null),           -
    //                              substance id
    //   Classify                   spectrum                            ApoIdentResultSet
    //   Quantify                   spectrum                            PlsnResultSet
    //   DiscardResults             -                                   -
    //   GetValidationDocument      model class id                      document
    //   GetAdditionalTestDocument  model class id (null: the module's) document
    //   GetIdentUpdateChanges      -                                   document, or null for none
    //   GetLicense                 -                                   document
    //   GetLogFiles                -                                   count n, then n times file name
    //                                                                  (text), file content
    //
    // ServerIsRunning only opens and closes a connection, without a request line.

    /// <summary>
    /// Client of the two analysis servers. Every request records its outcome in the connector of
    /// its analysis type (StateChanged when the error changes); requests that return a
    /// RemoteState or nothing report failures only there, GetServerInfo returns null and the
    /// others throw. GetSettings returns the settings given, which the callers update.
    /// </summary>
    public class RemoteManager : IRemoteManager
    {
        private static readonly TimeSpan SERVER_START_TIMEOUT = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The file system is not needed to reach the servers.
        /// </summary>
        public RemoteManager(IdentModuleSettings ident_module_settings, QuantifierModuleSettings quantifier_module_settings, ApoIdentFileSystem file_system)
        {
            this.ident_module_settings = ident_module_settings;
            this.quantifier_module_settings = quantifier_module_settings;
        }

        public QuantifierModuleConnector QuantifierConnector { get; set; } = new QuantifierModuleConnector();
        public event EventHandler StateChanged;
        public event EventHandler LoadingStarted;
        public event EventHandler LoadingProgressed;
        public event EventHandler LoadingFinished;

        public ApoIdentResultSet Classify(Spectrum spectrum)
        {
            last_analysis_type = AnalysisType.Identification;
            return Request(AnalysisType.Identification, nameof(Classify), ReadXml<ApoIdentResultSet>, SpectrumFile(spectrum));
        }

        public PlsnResultSet Quantify(Spectrum spectrum)
        {
            last_analysis_type = AnalysisType.Quantification;
            return Request(AnalysisType.Quantification, nameof(Quantify), ReadXml<PlsnResultSet>, SpectrumFile(spectrum));
        }

        /// <summary>
        /// Tells the server of the last Classify or Quantify to drop its result.
        /// </summary>
        public void DiscardResults()
        {
            if (last_analysis_type == AnalysisType.Invalid)
            {
                return;
            }

            try
            {
                Request<object>(last_analysis_type, nameof(DiscardResults), null);
            }
            catch (Exception)
            {
                // kept in the connector's state
            }

            last_analysis_type = AnalysisType.Invalid;
        }

        public byte[] GetAdditionalTestDocument(IdentModelClass model_class = null)
        {
            return Request(model_class?.DatabaseInfo.AnyalysisType ?? AnalysisType.Identification, nameof(GetAdditionalTestDocument), ReadBlock, Text(model_class?.Id));
        }

        public byte[] GetIdentUpdateChanges()
        {
            return Request(AnalysisType.Identification, nameof(GetIdentUpdateChanges), ReadBlock);
        }

        public byte[] GetLicense(AnalysisType analysis_type)
        {
            return Request(analysis_type, nameof(GetLicense), ReadBlock);
        }

        public Dictionary<string, byte[]> GetLogFiles(AnalysisType analysis_type)
        {
            return Request(analysis_type, nameof(GetLogFiles), reader =>
            {
                var log_files = new Dictionary<string, byte[]>();
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    string name = ReadText(reader);
                    log_files[name] = ReadBlock(reader);
                }

                return log_files;
            });
        }

        /// <summary>
        /// Null when the server cannot be reached or fails.
        /// </summary>
        public AnalysisServerInfo GetServerInfo(AnalysisType analysis_type)
        {
            try
            {
                return Request(analysis_type, nameof(GetServerInfo), ReadXml<AnalysisServerInfo>);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public RemoteSettings GetSettings(AnalysisType analysis_type)
        {
            return analysis_type == AnalysisType.Quantification ? quantifier_module_settings : ident_module_settings;
        }

        public byte[] GetValidationDocument(IdentModelClass model_class)
        {
            return Request(model_class.DatabaseInfo.AnyalysisType, nameof(GetValidationDocument), ReadBlock, Text(model_class.Id));
        }

        /// <summary>
        /// Raises LoadingStarted, LoadingProgressed for each model class received (the connector's
        /// CurrentModelClass) and LoadingFinished, also after a failure.
        /// </summary>
        public RemoteState LoadModelData(AnalysisType analysis_type)
        {
            ModuleConnector connector = GetConnector(analysis_type);
            connector.CurrentModelClass = null;
            connector.LoadingProgressFraction = 0;
            LoadingStarted?.Invoke(connector, EventArgs.Empty);

            try
            {
                Request<object>(analysis_type, nameof(LoadModelData), reader =>
                {
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        connector.CurrentModelClass = analysis_type == AnalysisType.Quantification
                            ? new QuantifierModelClass(ReadXml<PlsnApplication>(reader))
                            : ReadIdentModelClass(reader);
                        connector.LoadingProgressFraction = (i + 1.0) / count;
                        LoadingProgressed?.Invoke(connector, EventArgs.Empty);
                    }

                    return null;
                });
            }
            catch (Exception)
            {
                // kept in the connector's state
            }
            finally
            {
                LoadingFinished?.Invoke(connector, EventArgs.Empty);
            }

            return connector.State;
        }

        public RemoteState RegisterDevice(AnalysisType analysis_type, IDevice device)
        {
            try
            {
                Request<object>(analysis_type, nameof(RegisterDevice), null, Text(device.Info.SerialNumber));
            }
            catch (Exception)
            {
                // kept in the connector's state
            }

            return GetConnector(analysis_type).State;
        }

        /// <summary>
        /// Only a local module is installed on this machine: its installer's registry entry
        /// (Windows) names it.
        /// </summary>
        public bool ServerIsInstalled(AnalysisType analysis_type)
        {
            return GetServerProgram(analysis_type) != null;
        }

        public bool ServerIsRunning(AnalysisType analysis_type)
        {
            RemoteSettings settings = GetSettings(analysis_type);
            try
            {
                using var client = new TcpClient(settings.RemoteAddress, settings.RemotePort);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// A server that answers already is used as it is; otherwise an installed local module's
        /// program is started and awaited until it answers.
        /// </summary>
        public RemoteState StartServer(AnalysisType analysis_type)
        {
            ModuleConnector connector = GetConnector(analysis_type);
            RemoteSettings settings = GetSettings(analysis_type);
            try
            {
                if (!ServerIsRunning(analysis_type))
                {
                    string program = GetServerProgram(analysis_type);
                    if (program == null)
                    {
                        throw new Exception(string.Format(Catalog.GetString("No server answers at {0}:{1}."), settings.RemoteAddress, settings.RemotePort));
                    }

                    Process process = Process.Start(new ProcessStartInfo(program) { UseShellExecute = false });
                    processes[analysis_type] = process;

                    var start_time = Stopwatch.StartNew();
                    while (!ServerIsRunning(analysis_type))
                    {
                        if (process.HasExited || start_time.Elapsed > SERVER_START_TIMEOUT)
                        {
                            StopServer(analysis_type);
                            throw new Exception(string.Format(Catalog.GetString("The server {0} does not answer at {1}:{2}."), program, settings.RemoteAddress, settings.RemotePort));
                        }

                        Thread.Sleep(500);
                    }
                }

                SetState(connector, null);
            }
            catch (Exception e)
            {
                SetState(connector, e);
            }

            return connector.State;
        }

        /// <summary>
        /// Ends the server program that StartServer started; a server that was running before is
        /// left running.
        /// </summary>
        public void StopServer(AnalysisType analysis_type)
        {
            if (processes.Remove(analysis_type, out Process process))
            {
                process.Kill();
                process.Dispose();
            }
        }

        /// <summary>
        /// Tells the server of the model class (the ident module without one) which model class and
        /// substance the next analysis is for.
        /// </summary>
        public void UpdateAuthentificationSet(IdentModelClass model_class, string substance_id = "NOID")
        {
            try
            {
                Request<object>(model_class?.DatabaseInfo.AnyalysisType ?? AnalysisType.Identification, nameof(UpdateAuthentificationSet), null, Text(model_class?.Id), Text(substance_id));
            }
            catch (Exception)
            {
                // kept in the connector's state
            }
        }

        /// <summary>
        /// Sends one request (see the protocol above) and reads its reply with read_reply (none if
        /// null). The outcome goes into the connector's state; a failure is thrown on.
        /// </summary>
        private T Request<T>(AnalysisType analysis_type, string method, Func<BinaryReader, T> read_reply, params byte[][] blocks)
        {
            ModuleConnector connector = GetConnector(analysis_type);
            try
            {
                RemoteSettings settings = GetSettings(analysis_type);
                using var client = new TcpClient(settings.RemoteAddress, settings.RemotePort);
                using NetworkStream stream = client.GetStream();
                var writer = new BinaryWriter(stream);
                var reader = new BinaryReader(stream);

                writer.Write(Encoding.UTF8.GetBytes(method + " " + analysis_type + "\n"));
                foreach (byte[] block in blocks)
                {
                    writer.Write(block?.Length ?? -1);
                    if (block != null)
                    {
                        writer.Write(block);
                    }
                }
                writer.Flush();

                string status = ReadLine(reader);
                if (status != "OK")
                {
                    throw new Exception(status.StartsWith("ERROR ") ? status.Substring("ERROR ".Length) : status);
                }

                T reply = read_reply == null ? default : read_reply(reader);
                SetState(connector, null);
                return reply;
            }
            catch (Exception e)
            {
                SetState(connector, e);
                throw;
            }
        }

        private void SetState(ModuleConnector connector, Exception exception)
        {
            bool changed = connector.State.Exception?.Message != exception?.Message;
            connector.State = new RemoteState { Exception = exception };
            if (changed)
            {
                StateChanged?.Invoke(connector, EventArgs.Empty);
            }
        }

        private ModuleConnector GetConnector(AnalysisType analysis_type)
        {
            return analysis_type == AnalysisType.Quantification ? QuantifierConnector : ident_connector;
        }

        /// <summary>
        /// The InstallPath of the module's registry entry, for a local module where Windows has
        /// one; else null.
        /// </summary>
        private string GetServerProgram(AnalysisType analysis_type)
        {
            if (!OperatingSystem.IsWindows() || GetSettings(analysis_type).ModuleLocation != RemoteModuleLocationTypes.Local)
            {
                return null;
            }

            MSRegistry registry = MSRegistry.Create();
            HSRegistryEntry entry = analysis_type == AnalysisType.Quantification ? registry.QuantifierModule : registry.IdentModule;
            return entry.HasRegistryEntry && entry.InstallPath != string.Empty ? entry.InstallPath : null;
        }

        private static IdentModelClass ReadIdentModelClass(BinaryReader reader)
        {
            var database_type = Enum.Parse<AccessDatabaseType>(ReadText(reader));
            IdentModelClass model_class = ReadXml<IdentModelClass>(reader);
            model_class.DatabaseInfo = new AccessDatabaseInfo { DatabaseType = database_type, AnyalysisType = AnalysisType.Identification };
            model_class.InitResolver();
            return model_class;
        }

        private static byte[] SpectrumFile(Spectrum spectrum)
        {
            string file = Path.GetTempFileName();
            try
            {
                CSV.Write(spectrum, file);
                return File.ReadAllBytes(file);
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static byte[] Text(string text)
        {
            return text == null ? null : Encoding.UTF8.GetBytes(text);
        }

        private static string ReadLine(BinaryReader reader)
        {
            var line = new List<byte>();
            for (byte b = reader.ReadByte(); b != '\n'; b = reader.ReadByte())
            {
                line.Add(b);
            }

            return Encoding.UTF8.GetString(line.ToArray());
        }

        private static byte[] ReadBlock(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            if (length < 0)
            {
                return null;
            }

            byte[] block = reader.ReadBytes(length);
            if (block.Length != length)
            {
                throw new EndOfStreamException();
            }

            return block;
        }

        private static string ReadText(BinaryReader reader)
        {
            byte[] block = ReadBlock(reader);
            return block == null ? null : Encoding.UTF8.GetString(block);
        }

        private static T ReadXml<T>(BinaryReader reader)
        {
            return DataSerializer.Read<T>(new MemoryStream(ReadBlock(reader)));
        }

        private readonly IdentModuleSettings ident_module_settings;
        private readonly QuantifierModuleSettings quantifier_module_settings;
        private readonly IdentModuleConnector ident_connector = new IdentModuleConnector();
        private readonly Dictionary<AnalysisType, Process> processes = new Dictionary<AnalysisType, Process>();
        private AnalysisType last_analysis_type = AnalysisType.Invalid;
    }
}
