/*
 * Declares the component that works with the analysis servers. Per AnalysisType, it starts, stops
 * and checks servers, registers a device and loads model data. It then classifies or quantifies a
 * Spectrum into result sets. It also fetches documents, licenses, log files, settings and server
 * info. Events report state changes and model loading progress. The contract fixes no call order.
 * StartServer, RegisterDevice and LoadModelData each return a RemoteState, so callers can check
 * every step before going on.
 */
using System;
using System.Collections.Generic;

using Obrinex.Spectroscopy;
using Obrinex.SGS;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.AnalysisModule.Remoting;

using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.AnalysisModule.Identification.Result;

using Obrinex.ApoIdentCommon.ApoConfig;

namespace Obrinex.ApoIdentCore.Remoting
{
    public interface IRemoteManager
    {
        /// <summary>
        /// Has a setter, so the quantifier connector can be swapped after the manager exists.
        /// </summary>
        QuantifierModuleConnector QuantifierConnector { get; set; }
        event EventHandler StateChanged;
        event EventHandler LoadingStarted;
        event EventHandler LoadingProgressed;
        event EventHandler LoadingFinished;

        ApoIdentResultSet Classify(Spectrum spectrum);
        void DiscardResults();
        /// <summary>
        /// model_class defaults to null here, whereas GetValidationDocument requires one.
        /// </summary>
        byte[] GetAdditionalTestDocument(IdentModelClass model_class = null);
        byte[] GetIdentUpdateChanges();
        byte[] GetLicense(AnalysisType analysis_type);
        Dictionary<string,byte[]> GetLogFiles(AnalysisType analysis_type);
        AnalysisServerInfo GetServerInfo(AnalysisType analysis_type);
        RemoteSettings GetSettings(AnalysisType analysis_type);
        byte[] GetValidationDocument(IdentModelClass model_class);
        RemoteState LoadModelData(AnalysisType analysis_type);
        PlsnResultSet Quantify(Spectrum spectrum);
        RemoteState RegisterDevice(AnalysisType analysis_type, IDevice device);
        bool ServerIsInstalled(AnalysisType analysis_type);
        bool ServerIsRunning(AnalysisType analysis_type);
        RemoteState StartServer(AnalysisType analysis_type);
        void StopServer(AnalysisType analysis_type);
        /// <summary>
        /// When omitted, substance_id defaults to the literal "NOID".
        /// </summary>
        void UpdateAuthentificationSet(IdentModelClass model_class, string substance_id = "NOID");
    }
}
