using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.AnalysisModule;
using Obrinex.ApoIdent.Services;
using Obrinex.ApoIdent.ViewModels.MessageViewModels;
using Obrinex.ApoIdentCommon;
using Obrinex.ApoIdentCore;
using Obrinex.Unix;


namespace Obrinex.ApoIdent.ViewModels
{
    public partial class AboutDialogViewModel : DialogViewModel
    {
        /// <summary>
        /// Reads both module flags from the global states on every access, so nothing is cached and
        /// no change notification is raised for it.
        /// </summary>
        public bool BothInstalled
        {
            get
            {
                return control.GlobalStates.IsIdentModuleAvailable && control.GlobalStates.IsQuantifierModuleAvailable;

            }
        }

        public AboutDialogViewModel(AppControl control) : base(control)
        {
            // ProductInfo starts empty because AddDeviceInfos appends to it. Connection and
            // ProductSerial start null, which string concatenation treats as empty, so appending
            // gives the same result.
            ProductInfo = string.Empty;
            IdentModuleNameVersion = string.Empty;
            QuantifierModuleNameVersion = string.Empty;

            // AddDeviceInfos and AddChemometricModules read control, so it has to be assigned
            // before they run.
            this.control = control;

            ProgramName = ApoIdentInfo.NAME_PREFIX + ApoIdentInfo.NAME;
            ProgramNameVersion = ApoIdentInfo.NAME_PREFIX + ApoIdentInfo.NAME + " " + ApoIdentInfo.FullVersion;
            Copyright = ApoIdentInfo.COPYRIGHT;
            // {0} is filled with ProgramName, so ProgramName must already be set at this point.
            ChemometricModulsLabel = string.Format(Catalog.GetString("Chemometrical modules for {0}"), ProgramName);
            WhiteReference = Catalog.GetString("White reference: ") + Catalog.GetString("Zenith");
            SupportInfo = Catalog.GetString("info@vendor.example +00 000 000 000 0");
            // Both run once, here, so the dialog shows the device and module state from the moment
            // it was created.
            AddDeviceInfos();
            AddChemometricModules();
        }

        private void AddDeviceInfos()
        {
            // With no detected device, HasProductInfo stays false and the product, connection and
            // serial texts keep their initial values.
            if (!control.MeasurementManager.Finder.DeviceExists)
            {
                return;
            }

            ProductInfo += string.Format(Catalog.GetString("Product: {0}"), control.MeasurementManager.Finder.ProductName);
            Connection += string.Format(Catalog.GetString("Connection: {0}"), control.MeasurementManager.Finder.ConnectionType);

            // For a remote device the server address follows the connection type after " - ".
            if (control.MeasurementManager.Finder.Device.Info.IsRemote)
            {
                Connection += " - " + control.MeasurementManager.Finder.RemoteDeviceServerAddress;
            }

            ProductSerial += string.Format(Catalog.GetString("Serial number: {0}"), control.MeasurementManager.Finder.Serial);

            // Set last, so the flag turns true only after all three texts have been filled.
            HasProductInfo = true;
        }

        private void AddChemometricModules()
        {
            // The flags are copied once and also decide which of the two entries below are added.
            HasIdentModule = control.GlobalStates.IsIdentModuleAvailable;
            HasQuantifierModule = control.GlobalStates.IsQuantifierModuleAvailable;
            if (HasIdentModule)
            {
                // The remote settings supply the module version and server suffix that Modules
                // writes into its link label.
                ApoIdentCommon.ApoConfig.RemoteSettings settings = control.SubstanceManager.GetRemoteSettings(AnalysisType.Identification);
                ChemometricModules.Add(new Modules(AnalysisType.Identification, settings, control, SubNotificationManager));
            }

            if (HasQuantifierModule)
            {
                ApoIdentCommon.ApoConfig.RemoteSettings settings = control.SubstanceManager.GetRemoteSettings(AnalysisType.Quantification);
                ChemometricModules.Add(new Modules(AnalysisType.Quantification, settings, control, SubNotificationManager));
            }
        }

        public partial class Modules : ObservableObject
        {
            /// <summary>
            /// Tells the commands which module's certificate and license to fetch.
            /// </summary>
            private readonly AnalysisType AnalysisType;
            private readonly AppControl control;

            [ObservableProperty]
            private NotificationLightManager _subNotificationManager;

            [ObservableProperty]
            private string _licenseToolTip;

            [ObservableProperty]
            private string _certificateToolTip;

            [ObservableProperty]
            private string _linkLabel;

            public Modules(
                AnalysisType analysis_type,
                ApoIdentCommon.ApoConfig.RemoteSettings settings,
                AppControl control,
                NotificationLightManager sub_notification_manager)
            {
                SubNotificationManager = sub_notification_manager;

                var productName = analysis_type.GetProductName();
                LicenseToolTip = string.Format(Catalog.GetString("Show {0} license"), productName);
                CertificateToolTip = string.Format(Catalog.GetString("Show {0} certificate"), productName);
                // With product P, version 2.1 and suffix S, the label becomes "P Version 2.1-S",
                // where "Version" is translated.
                LinkLabel = productName + " " + Catalog.GetString("Version") + " ";
                LinkLabel += settings.ModuleVersion + "-" + settings.ServerSuffix;
                AnalysisType = analysis_type;
                this.control = control;
            }

            [RelayCommand]
            public void ShowUpdateCertificate()
            {
                try
                {
                    // The document manager signals failure by returning false. Rethrowing its
                    // error message and stored exception lets one catch block report both kinds of
                    // failure.
                    if (!control.DocumentManager.ShowUpdateCertificate(AnalysisType))
                    {
                        throw new Exception(control.DocumentManager.ErrorMessage, control.DocumentManager.Exception);
                    }
                }
                catch (Exception ex)
                {
                    MessageViewModel message_view_model = new(control, Catalog.GetString("Error"), $"Cannot show update certificate for {this.AnalysisType}: {ex.Message}");
                    SubNotificationManager.AddDialogViewModel(message_view_model);
                }
            }

            [RelayCommand]
            public void ShowModuleLicense()
            {
                try
                {
                    string licenseText = control.GetLicenseText(AnalysisType);

                    // A null or empty license text is replaced with a placeholder, so the message
                    // never opens blank.
                    if (string.IsNullOrEmpty(licenseText))
                    {
                        licenseText = Catalog.GetString("License is currently not available.");
                    }

                    MessageViewModel mvm = new(control, Catalog.GetString("License"), licenseText);

                    SubNotificationManager.AddDialogViewModel(mvm);
                }
                catch (Exception ex)
                {
                    MessageViewModel mvm = new(control, Catalog.GetString("Error"), $"Cannot show license  for {this.AnalysisType}: {ex.Message}");
                    SubNotificationManager.AddDialogViewModel(mvm);
                }
            }
        }


        /// <summary>
        /// The generator makes a public observable property from each field, and the view binds to
        /// these.
        /// </summary>
        [ObservableProperty]
        string _programName, _chemometricModulsLabel, _programNameVersion, _copyright;

        [ObservableProperty]
        bool _hasIdentModule, _hasQuantifierModule;

        [ObservableProperty]
        public bool _hasProductInfo;

        [ObservableProperty]
        string _identModuleNameVersion, _quantifierModuleNameVersion;

        [ObservableProperty]
        public string _productInfo;

        [ObservableProperty]
        public string _connection;

        [ObservableProperty]
        public string _productSerial;

        [ObservableProperty]
        string _supportInfo;

        [ObservableProperty]
        public string _whiteReference;

        /// <summary>
        /// AddChemometricModules adds at most two entries: identification first, then
        /// quantification.
        /// </summary>
        [ObservableProperty]
        ObservableCollection<Modules> _chemometricModules = [];

        [RelayCommand]
        void CloseAboutDialog()
        {
            try
            {
                // If closing throws, Confirm is skipped and the error is shown instead.
                control.CloseAboutDialog();
                Confirm();
            }
            catch (Exception e)
            {
                ShowErrorMessage("Cannot close about dialog: " + e.Message, e);
            }
        }

        [RelayCommand]
        public void ShowLicense()
        {
            MessageViewModel mvm = new(control, Catalog.GetString("License"), ApoIdentInfo.LICENSE);

            SubNotificationManager.AddDialogViewModel(mvm);
        }

        [RelayCommand]
        public void ShowContributors()
        {
            // Joins the authors one per line.
            MessageViewModel mvm = new(control, Catalog.GetString("Contributors"), string.Join("\n", ApoIdentInfo.AUTHORS));

            SubNotificationManager.AddDialogViewModel(mvm);
        }

        [RelayCommand]
        public void ShowServiceCenter()
        {
            try
            {
                // Any exception from opening the service center view is shown as an error message.
                control.ShowServiceCenterView();
            }
            catch (Exception e)
            {
                ShowErrorMessage("Cannot open Service Center URI: " + e.Message, e);
            }
        }
    }
}
