/*
 * Sits between the GUI and the section managers: the constructor builds the configuration, the
 * global states and one manager per section in a fixed order, and the GUI hears only through
 * UpdateGuiNeeded (display changes) and ActionNeeded (window actions). Connect runs a chain of
 * steps: reset, device, installation check, start, version, release, registration and load for
 * each module, finder, warm-up, then success. A failing step resets state, shows an error and
 * stops the chain. Measuring, reconnecting and device removal run on background tasks inside
 * ProgramSync's critical zone. Exit goes through the BeginExit, ContinueExit and EndExit actions,
 * and the GUI can stop it through GlobalStates.ExitContiueAction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Threading.Tasks;

using Obrinex.Unix;

using Obrinex.Common.IO;
using Obrinex.Common.I18n;

using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Remoting;

using Obrinex.SGS;
using Obrinex.SGS.Benchtop;

using Obrinex.Spectroscopy.Method;
using Obrinex.Spectroscopy.Math.LevenbergMarquardt;

using Obrinex.ApoIdentCommon;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;

using Obrinex.GuiExtensions;
using Obrinex.GuiExtensions.Dialog;

using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.ActionControl;
using Obrinex.ApoIdentCore.ComplexFinder;
using Obrinex.ApoIdentCore.Reporting.LabelPrint;
using Obrinex.ApoIdentCore.Reporting.ReportData;
using Obrinex.ApoIdentCore.SectionManager.Measurement;
using Obrinex.ApoIdentCore.SectionManager.Substance;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.ApoIdentCore.SoftwareUpgrade;
using Obrinex.ApoIdentCore.SoftwareDevelopment;

namespace Obrinex.ApoIdentCore
{
  /// <summary>
  /// Contains the main business logic and measures the confrontation between gui and logic.
  /// </summary>
  public partial class AppControl
  {
		#region - Fields -
		/// <summary>
		/// Set while Connect runs, and a Connect that finds it set returns at once. It is volatile
		/// so the background tasks that call Connect see the current value.
		/// </summary>
		volatile bool							_sealed_connect;

    private readonly IRemoteManagerFactory remote_manager_factory;
    private readonly IMeasurementManagerFactory measuring_manager_factory;

    /// <summary>
    /// True while a menu dialog is open: ShowDataBackupDialog refuses to open another, and the
    /// close handlers in the dialogs file set it back to false.
    /// </summary>
    private bool menu_dialog_is_opening;
    #endregion


    #region - Entry point of gui -
    /// <summary>
    /// Updates the GUI.
    /// </summary>
    public event ApoUpdateHandler UpdateGuiNeeded;

    /// <summary>
    /// Requests a GUI action.
    /// </summary>
    public event ApoActionHandler ActionNeeded;
    #endregion


    #region - Server initialization -
    /// <summary>
    /// Initializes an instance of the <see cref="Obrinex.ApoIdentCore.AppControl"/> class.
    /// </summary>
    public AppControl(
      bool windows_profile_changed, string configuration_path, bool is_release_mode, DeviceList device_list, int release_candidate_version,
      IMeasurementManagerFactory measuringManagerFactory, IRemoteManagerFactory remote_manager_factory)
    {
      this.measuring_manager_factory = measuringManagerFactory;
      this.remote_manager_factory = remote_manager_factory;
      Console.WriteLine("Start AppControl");

      IsReleaseMode = is_release_mode;

      DevelopmentSupport = new DevelopmentSupport();

      if (IsReleaseMode)
      {
        ApoIdentInfo.ReleaseCandidateVersion = release_candidate_version;
      }

      // Records the thread that built the controller.
      MainThreadId			= Environment.CurrentManagedThreadId;
      Locale						= CatalogLocale.GetLocaleType();
      GuiSyncControl		= new SyncControl();
      GuiActionSync			= new GuiActionSync();
      ProgramSync				= new ProcessControl();

      Console.WriteLine($"windows_profile_changed: {windows_profile_changed}");
      Console.WriteLine($"configuration_path: {configuration_path}");

      try   
      {
        FileSystem = new ApoIdentFileSystem(windows_profile_changed, configuration_path);
      }
      catch (Exception ex)
      {
        Console.WriteLine("Error in new ApoIdentFileSystem");
        Console.WriteLine(ex);
      }

      Console.WriteLine($"Init Config: {FileSystem.ConfigFilePath}");
      // The order matters. The config comes first, then global states. InitSubstanceManagement
      // reads module settings from the config, InitSpecimenManager receives GlobalStates,
      // InitMeasurementManager comes before the finder handlers can act, and InitDocumentManager
      // needs SubstanceManager and FileSystem.
      InitConfig(FileSystem.ConfigFilePath);

      Console.WriteLine("this.InitGlobalStates(): ");

      InitGlobalStates();

      Console.WriteLine("this.InitPharmacyManager();");

      InitPharmacyManager();

      Console.WriteLine("this.InitSubstanceManagement();");

      InitSubstanceManagement();

      Console.WriteLine("this.InitSpecimenManager();");

      InitSpecimenManager();

      Console.WriteLine("this.InitGenericSpecimenManager();");

      InitGenericSpecimenManager();

      Console.WriteLine("this.InitMeasurementManager(device_list);");

      InitMeasurementManager(device_list);

      Console.WriteLine("this.InitResultManager();");

      InitResultManager();

      Console.WriteLine("this.InitProtocolManager();");

      InitProtocolManager();

      Console.WriteLine("this.InitDocumentManager();");

      InitDocumentManager();
      
      Console.WriteLine("End AppControl");
    }

    private void InitConfig(string config_dir_file)
    {
      Console.WriteLine($"Start: {nameof(InitConfig)}(string config_dir_file)");
      
      try
      {
        // The settings, the profile manager and the module settings exposed below all come from
        // this object.
        Config = new Configurations(config_dir_file, 5);
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message);
      }

      Console.WriteLine("this.Config.ConnectionSettingsChanged += this.OnConnectionSettingsChanged;");

      // Connection settings changes can trigger a reconnect, profile list changes reset the
      // selection, and profile settings changes can recreate the archive.
      Config.ConnectionSettingsChanged += OnConnectionSettingsChanged;
      Config.ProfilesChanged += OnProfilesChanged;
      Config.ProfileSettingsChanged += OnProfileSettingsChanged;
      
      Console.WriteLine($"End: {nameof(InitConfig)}(string config_dir_file)");
    }
    #endregion


    #region - Configuration -
    /// <summary>
    /// Saves the configuration.
    /// </summary>
    public void SaveConfig()
    {
      // Write errors are only printed; Connect and the exit sequence call this without handling
      // failures.
      try
      {
        Config.WriteSafe(FileSystem.ConfigFilePath);
      }
      catch (Exception ex)
      {
        Console.WriteLine("Cannot save last used ip address: {0}", ex);
      }
    }

    /// <summary>
    /// Stashes all settings.
    /// </summary>
    public void StashSettings()
    {
      Config.StashAll();
    }

    /// <summary>
    /// Restores all stashed settings.
    /// </summary>
    public void UnstashSettings()
    {
      Config.UnstashAll();
    }
    #endregion


    #region - Label printer -
    /// <summary>
    /// Opens the settings dialog of the label printer.
    /// </summary>
    public void ShowLabelPrinterSettings(string sender)
    {
      try
      {
        // Removing before adding keeps exactly one subscription, however often the dialog is
        // opened.
        LabelPrinter.PrinterProcessExited -= OnLabelPrinterSettingsExited;
        LabelPrinter.PrinterProcessExited += OnLabelPrinterSettingsExited;

        Console.WriteLine("Starting printer control...");
        LabelPrinter.StartLabelPrinterSettingsDialog(LabelPrinterSettings.PrinterName, LabelPrinterSettings.PaperSize);
        Console.WriteLine("Success.");
      }
      catch (Exception ex)
      {
        var arg = new UpdateArgs
        {
          DialogArgs = new DialogArgs
          {
            StandardDialogType  = StandardDialogType.WarningDialog,
            Message             = string.Format(Catalog.GetString("Cannot open printer settings: {0}"), ex.Message),
            Sender              = sender
          }
        };

        UpdateGuiNeeded?.Invoke(arg);
      }
    }

    private void OnLabelPrinterSettingsExited(object sender, EventArgs e)
    {
      try
      {
        // The sender is a string array holding the printer name and then the paper size. Values
        // are applied only if both still match the current settings. The millimetre size comes
        // from the PaperSize, which gives hundredths of an inch: a width of 400 becomes 400 × 25.4
        // / 100 = 101.6 mm. Any error, such as a wrong sender or a missing size key, is swallowed.
        var printer_values  = (string[])sender;
        string printer_name = printer_values[0];
        string paper_size   = printer_values[1];

        if (printer_name != LabelPrinterSettings.PrinterName)
          return;

        if (paper_size != LabelPrinterSettings.PaperSize)
          return;

        LabelPrinterSettings.PaperWidthMM   = CurrentPaperSizes[LabelPrinterSettings.PaperSize].Width * 25.4 / 100d;
        LabelPrinterSettings.PaperHeightMM  = CurrentPaperSizes[LabelPrinterSettings.PaperSize].Height * 25.4 / 100d;
      }
      catch
      {
      }
    }

    /// <summary>
    /// Prints a test label.
    /// </summary>
    public void TestLabelPrinting(string sender)
    {
      Console.WriteLine("Printing test label...");

      try
      {
        // Identification is the default. A quantifier-only setup prints through TestLabelPrinter
        // without report info.
        var analysis_type = AnalysisType.Identification;

        if (GlobalStates.IsOnlyQuantifierModuleAvailable)
          analysis_type = AnalysisType.Quantification;

        if (analysis_type == AnalysisType.Identification)
        {
          var report_info = ReportInfo.GetTestReportInfo(analysis_type, ProfileManager.CurrentProfile);
          LabelPrinter.Print(LabelPrinterSettings, report_info);
        }
        else
        {
          TestLabelPrinter.Print(LabelPrinterSettings);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine(ex);

        var arg = new UpdateArgs
        {
          DialogArgs = new DialogArgs
          {
            StandardDialogType  = StandardDialogType.WarningDialog,
            Title               = Catalog.GetString("Error"),
            Message             = string.Format(Catalog.GetString("Cannot print test label: {0}"), ex.Message),
            Sender              = sender
          }
        };

        UpdateGuiNeeded?.Invoke(arg);
      }
    }

    /// <summary>
    /// Opens the manual of the label printer.
    /// </summary>
    public void ShowLabelPrinterInfo(string sender)
    {
      try
      {
        // Opens the printer manual through the file system; failures become a warning dialog
        // tagged with the caller's sender string.
        FileSystem.OpenPdf("printer_manual.pdf");
      }
      catch (Exception ex)
      {
        var arg = new UpdateArgs
        {
          DialogArgs = new DialogArgs
          {
            StandardDialogType  = StandardDialogType.WarningDialog,
            Title               = Catalog.GetString("Error"),
            Message             = string.Format(Catalog.GetString("Cannot open URI: {0}"), ex.Message),
            Sender              = sender
          }
        };

        UpdateGuiNeeded?.Invoke(arg);
      }
    }

    /// <summary>
    /// Resets the label printer settings to the paper defaults.
    /// </summary>
    public void ResetLabelPrinterSettings()
    {
      // Returns to the paper's own size (for example, 250 hundredths of an inch become 63.5 mm),
      // no rotation, scale 1 and zero offsets. A paper size missing from CurrentPaperSizes throws
      // KeyNotFoundException to the caller.
      LabelPrinterSettings.PaperWidthMM   = CurrentPaperSizes[LabelPrinterSettings.PaperSize].Width * 25.4 / 100d;
      LabelPrinterSettings.PaperHeightMM  = CurrentPaperSizes[LabelPrinterSettings.PaperSize].Height * 25.4 / 100d;
      LabelPrinterSettings.Orientation    = PrinterOrientation.Degree_0;
      LabelPrinterSettings.Scale          = 1d;
      LabelPrinterSettings.X_IndentMM     = 0d;
      LabelPrinterSettings.Y_IndentMM     = 0d;
    }
    #endregion


    #region - Connection -
    /// <summary>
    /// Runs the connection.
    /// </summary>
    public void RunFirstConnection()
    {
      // Runs on a background task inside the critical zone: it converts report metadata, connects,
      // then asks for the customer advice dialog. Connect catches errors from its own steps, so
      // this catch mostly gets errors from the conversion or the dialog update.
      Task.Run(() =>
      {
		    try
			  {
			    ProgramSync.EnterCriticalZone();

			    ReportInfo.ConvertToMetaData2_0(this);

          Connect();

          var dialog_arg = new UpdateArgs
          {
            DialogArgs =
						{
							ApoDialogType = GuiControl.ApoDialogType.ImportantCustomerAdvice
						}
          };

          UpdateGuiNeeded?.Invoke(dialog_arg);
			  }
			  catch (Exception ex)
			  {
					var arg = UpdateArgs.GetReloadAllArg();

					arg.CursorState                   = CursorState.Default;
					arg.DialogArgs.StandardDialogType	= StandardDialogType.ErrorDialog;
					arg.DialogArgs.Message            = string.Format(Catalog.GetString("Error initializing Apo-Ident: {0}"), ex.Message);
					arg.DialogArgs.Exception          = ex;

					UpdateGuiNeeded?.Invoke(arg);
			  }
			  finally
			  {
			    // Always leaves the critical zone, even when the conversion or Connect throws.
			    ProgramSync.LeaveCriticalZone();
			  }
			});
    }

    /// <summary>
    /// Runs the connection steps in order. Each step that returns false has already reported the
    /// problem and reset its state, so Connect just stops. The early return on _sealed_connect
    /// comes before the try, so it skips the finally and leaves the running Connect untouched.
    /// Every other exit path, including a false from InitConnection, runs the finally.
    /// </summary>
    private void Connect()
    {
      // verhindert, dass an zwei Stellen gleichzeitig connected wird
      if (_sealed_connect)
        return;

      try
      {
        _sealed_connect = true;

        if (!InitConnection()) 
          return;

        // Every profile loads its cached data before the device is touched.
        InitConnectionSetProfiles();

        if (!InitConnectionDevice())
          return;

        if (!InitConnectionCheckInstallations())
          return;

        if (!InitConnectionAnalysisModules())
          return;

        if (!InitConnectionFinder())
          return;

        if (!InitConnectionWarmup())
          return;

        InitConnectionExit();
        InitConnectionUpdateDocu();

        // not measurable routine
        InitNotMeasurableSubstances();

        // Success is only reached after the exit check, the document loading and the
        // not-measurable rebuild.
        InitConnectionSuccess();

		    // Update reminders come last, after the ready state is shown; each reminder skips a
		    // module that is not available.
		    InitConnectionRemindForUpdate(AnalysisType.Identification);
        InitConnectionRemindForUpdate(AnalysisType.Quantification);
      }
	    catch (Exception ex)
	    {
		    InitConnectionError(ex);
	    }
	    finally
      {
        // Cleared first, so a later Connect can run even if a step below throws.
        _sealed_connect = false; 

        var args = new UpdateArgs
        {
          StatusBarInfo = new StatusBarInfo
          {
            ProgressBarVisible = false
          }
        };

        UpdateGuiNeeded?.Invoke(args);
        
        SetReadyForSubstanceInput();

        // Puts back the device list events that InitConnection detaches when it starts a
        // connection.
        MeasurementManager.AddDeviceListEvents();
      }
    }
    
    /// <summary>
    /// Refuses when a quit is pending, or when already connected to a local device; a remote device
    /// is reconnected. Otherwise it clears the connection flags, resets the substance manager,
    /// detaches device list events, closes windows and shows the working splash with a busy cursor.
    /// </summary>
    private bool InitConnection()
    {
	    if (GlobalStates.QuitRequested) return false;

	    // For example, connected with a local device gives false and nothing is reset; connected
	    // with a remote device continues into a full reconnect.
	    if (GlobalStates.ConnectionSuccess && !MeasurementManager.Finder.Device.Info.IsRemote) return false;

      GlobalStates.ConnectionSuccess	= false;
      GlobalStates.HasNotMeasurableData = false;

      SubstanceManager.ResetAvailableModules();
      SubstanceManager.Reset();
      MeasurementManager.RemoveDeviceListEvents();

      var control_arg = new ApoActionArg { Action = ApoActionType.CloseWindows };
      ActionNeeded?.Invoke(control_arg);

      // GUI Initialisieren (wait-Cursor)
      Console.WriteLine("Init connection device - analysis module ...");
      
      GlobalStates.Busy = true;
        
      UpdateArgs gui_arg									= UpdateArgs.GetReloadAllArg();
      gui_arg.ClearLastError							= true;
      gui_arg.StatusBarInfo								= new StatusBarInfo { State = string.Empty, DeviceInfoText = string.Empty };
      gui_arg.AnimationType								= ProgramState.Working;
      gui_arg.SplashScreenState						= SplashScreenState.Start;
      gui_arg.CursorState									= CursorState.Busy;

      UpdateGuiNeeded?.Invoke(gui_arg);

      return true;      
    }

    /// <summary>
    /// Returns the result of InitDevice(null). On failure the finder is reset and the finder's own
    /// error title, message and exception are shown; the config is saved in both cases.
    /// </summary>
    private bool InitConnectionDevice()
    {
      Console.WriteLine("\tInitializing instrument ...");
      ShowCurrentState(Catalog.GetString("Initializing device"), 500);

      bool is_device_initialized = MeasurementManager.Finder.InitDevice(null);

      if (!is_device_initialized)
      {
        InitConnectionWithFinderReset();

        UpdateArgs arg													= UpdateArgs.GetReloadAllArg();
        arg.CursorState													= CursorState.Default;
        arg.AnimationType												= ProgramState.DeviceConnectionFailed;
        arg.SplashScreenState										= SplashScreenState.Abort;
        arg.DialogArgs.StandardDialogType				= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Title										= MeasurementManager.Finder.ErrorTitle;
        arg.DialogArgs.Message									= MeasurementManager.Finder.ErrorMessage;
        arg.DialogArgs.Exception								= MeasurementManager.Finder.Exception;

        UpdateGuiNeeded?.Invoke(arg);
      }

      SaveConfig();
      
      return is_device_initialized;
    }

    /// <summary>
    /// A module counts as installed if IsModuleInstalled says so or its server returns info. The
    /// quantifier module is checked only when the finder's IsES20 flag is set, which also changes
    /// the error text. For example, a device without that flag and no identification module gives
    /// the "No IdentModule found." dialog and false.
    /// </summary>
    private bool InitConnectionCheckInstallations()
    {
      Console.WriteLine("Check installations analysis servers ....");
      ShowCurrentState(Catalog.GetString("Checking server installations"), 500);

      string dialog_title	= string.Empty;
      string dialog_message = string.Empty;

      Console.WriteLine("Start this.SubstanceManager.IsModuleInstalled ....");
      bool is_ident_module_installed = SubstanceManager.IsModuleInstalled(AnalysisType.Identification);
      Console.WriteLine("End this.SubstanceManager.IsModuleInstalled ....");

      if (!is_ident_module_installed)
      {
        is_ident_module_installed = SubstanceManager.GetServerInfo(AnalysisType.Identification) != null;
      }

      System.Console.WriteLine("this.SubstanceManager.IsModuleInstalled " + is_ident_module_installed.ToString());

      bool is_quantifier_module_installed = false;

      if (MeasurementManager.Finder.IsES20)
      {
        is_quantifier_module_installed = SubstanceManager.IsModuleInstalled(AnalysisType.Quantification);
        if (!is_quantifier_module_installed)
        {
          is_quantifier_module_installed = SubstanceManager.GetServerInfo(AnalysisType.Quantification) != null;
        }

        dialog_title		= Catalog.GetString("No analysis module found.");
        dialog_message	= Catalog.GetString("Currently there is no database module installed. This component is required to perform substance analyses on your local computer. Please also check if a compatible version is installed.");
      }
      else
      {
        dialog_title		= Catalog.GetString("No IdentModule found.");
        dialog_message	= Catalog.GetString("Currently there is no IdentModule installed. To proceed, please install the IdentModule.");
      }

      if (!is_ident_module_installed && !is_quantifier_module_installed)
      {
        InitConnectionWithFinderReset(AnalysisType.Invalid);

        UpdateArgs arg													= UpdateArgs.GetReloadAllArg();
        arg.CursorState													= CursorState.Default;
        arg.AnimationType												= ProgramState.ServerConnectionFailed;
        arg.SplashScreenState										= SplashScreenState.Abort;
        arg.DialogArgs.StandardDialogType				= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Title										= dialog_title;
        arg.DialogArgs.Message									= dialog_message;
		    
		    UpdateGuiNeeded?.Invoke(arg);
      }
      else
      {
        // The available modules are recorded again from scratch, but only when at least one was
        // found.
        GlobalStates.ResetAvailableModules();

        if (is_ident_module_installed)
          GlobalStates.AddInstallation(true);

        if (is_quantifier_module_installed)
          GlobalStates.AddInstallation(false);
      }

      return is_ident_module_installed || is_quantifier_module_installed;
    }

    /// <summary>
    /// Goes through every AnalysisType value but acts only on Identification and Quantification
    /// when GlobalStates marks them available. Quantification is skipped unless IsES20 is set. For
    /// each module the five steps run in order, and the first failure ends the whole method with
    /// false. After all modules, at least one model class must be loaded.
    /// </summary>
    private bool InitConnectionAnalysisModules()
    {
      foreach (AnalysisType analysis_type in Enum.GetValues(typeof(AnalysisType)))
      {
        if ((analysis_type == AnalysisType.Identification) || (analysis_type == AnalysisType.Quantification))
        {
          if (((analysis_type == AnalysisType.Identification)		 && (GlobalStates.IsIdentModuleAvailable)) ||
              ((analysis_type == AnalysisType.Quantification) && (GlobalStates.IsQuantifierModuleAvailable)))
          {
		        if ((analysis_type == AnalysisType.Quantification) && (!MeasurementManager.Finder.IsES20))
              continue;
		        
            if (!InitConnectionStartServer(analysis_type))     return false;
            if (!InitConnectionCheckVersion(analysis_type))    return false;
            if (!InitConnectionCheckReleaseState(analysis_type)) return false;
            if (!InitConnectionRegistration(analysis_type))    return false;
            if (!InitConnectionLoadData(analysis_type))        return false;
          }
        }
      }

      return InitConnectionCheckLoadedData();
    }
    
    private bool InitConnectionStartServer(AnalysisType analysis_type)
    {
      Console.WriteLine("Starting server for {0} ....", analysis_type.GetProductName());
      ShowCurrentState(string.Format(Catalog.GetString("Starting {0}"), analysis_type.GetProductName()), 500);
      
      // A RemoteState without error lets the chain continue; otherwise its exception text is shown
      // in the dialog.
      RemoteState remote_state = SubstanceManager.StartServer(analysis_type);

      if (!remote_state.NoError)
      {
        string dialog_title			= Catalog.GetString("No server started.");
        string dialog_message		= string.Format(
          Catalog.GetString("The server for {0} could not be started: {1}"),
          analysis_type.GetProductName(), remote_state.Exception.Message);
        
        InitConnectionWithFinderReset();

        UpdateArgs arg													= UpdateArgs.GetReloadAllArg();
        arg.CursorState													= CursorState.Default;
        arg.AnimationType												= ProgramState.ServerConnectionFailed;
        arg.SplashScreenState										= SplashScreenState.Abort;
        arg.DialogArgs.StandardDialogType				= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Title										= dialog_title;
        arg.DialogArgs.Message									= dialog_message;
        arg.DialogArgs.Exception								= remote_state.Exception;
	      
	      UpdateGuiNeeded?.Invoke(arg);
      }

      return remote_state.NoError;
    }

    private bool InitConnectionCheckVersion(AnalysisType analysis_type)
    {
      Console.WriteLine("Check assembly version for {0} ....", analysis_type.GetProductName());
      ShowCurrentState(string.Format(Catalog.GetString("Checking {0} version"), analysis_type.GetProductName()), 500);

      // The server's short assembly version must equal the substance manager's expected version as
      // a Version object, so every component present takes part in the comparison.
      Version server_assembly_version = new Version(SubstanceManager.GetServerInfo(analysis_type).Version.ShortAssemblyVersion);

      if (server_assembly_version != SubstanceManager.ApoIdentVersion)
      {
        string dialog_title			= string.Format(
					Catalog.GetString("Incompatible {0} version."), analysis_type.GetProductName());

        string dialog_message		= string.Format(
          Catalog.GetString("The installed version of the {1} is not compatible. Please install the version {0}.x or deinstall the current version."),
					SubstanceManager.ApoIdentVersion, analysis_type.GetProductName());

        // Only this module's installation entry is removed, together with the shared finder and
        // server reset.
        InitConnectionWithFinderReset(analysis_type);

        UpdateArgs arg													= UpdateArgs.GetReloadAllArg();
        arg.CursorState													= CursorState.Default;
        arg.AnimationType												= ProgramState.ServerConnectionFailed;
        arg.SplashScreenState										= SplashScreenState.Abort;
        arg.DialogArgs.StandardDialogType				= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Title										= dialog_title;
        arg.DialogArgs.Message									= dialog_message;
	      
	      UpdateGuiNeeded?.Invoke(arg);

        return false;
      }

      return true;
    }

    private bool InitConnectionCheckReleaseState(AnalysisType analysis_type)
    {
      Console.WriteLine("Check release state for {0} ....", analysis_type.GetProductName());
      ShowCurrentState(string.Format(Catalog.GetString("Checking {0} state"), analysis_type.GetProductName()), 500);

      // A test (non-release) server stops the connection. A released one is passed to
      // GlobalStates.AddInstallation again: true for identification, false for quantification.
      bool is_release = SubstanceManager.GetServerInfo(analysis_type).IsRelease;

      if (!is_release)
      {
        string dialog_title			= string.Format(Catalog.GetString("Unreleased {0} version."), analysis_type.GetProductName());
        string dialog_message		= string.Format(Catalog.GetString("The installed version of the {0} is a test version. "), analysis_type.GetProductName());

        InitConnectionWithFinderReset(analysis_type);

        UpdateArgs arg													= UpdateArgs.GetReloadAllArg();
        arg.CursorState													= CursorState.Default;
        arg.AnimationType												= ProgramState.ServerConnectionFailed;
        arg.SplashScreenState										= SplashScreenState.Abort;
        arg.DialogArgs.StandardDialogType				= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Title										= dialog_title;
        arg.DialogArgs.Message									= dialog_message;
		  
        UpdateGuiNeeded?.Invoke(arg);
      }
	    else if (analysis_type == AnalysisType.Identification)
	    {
		    GlobalStates.AddInstallation(true);
	    }
	    else
	    {
		    GlobalStates.AddInstallation(false);
	    }

      return is_release;
    }

    private bool InitConnectionRegistration(AnalysisType analysis_type)
    {
      Console.WriteLine("Register device at {0} ....", analysis_type.GetProductName());
      ShowCurrentState(string.Format(Catalog.GetString("Registering device at {0}"), analysis_type.GetProductName()), 500);

      // Registers the finder's current device at the module; the error message names the device by
      // its serial.
      RemoteState remote_state = SubstanceManager.RegisterDevice(analysis_type, MeasurementManager.Finder.Device);

      if (!remote_state.NoError)
      {
        string dialog_title			= string.Format(Catalog.GetString("No models loaded from {0}."), analysis_type.GetProductName());
        string dialog_message		= string.Format(Catalog.GetString("Registration for device {0} at {1} failed: {2}"),
                    MeasurementManager.Finder.Serial, analysis_type.GetProductName(), remote_state.Exception.Message);

        InitConnectionWithFinderReset();

        UpdateArgs arg													= UpdateArgs.GetReloadAllArg();
        arg.CursorState													= CursorState.Default;
        arg.AnimationType												= ProgramState.DeviceRegistrationFailed;
        arg.SplashScreenState										= SplashScreenState.Abort;
        arg.DialogArgs.StandardDialogType				= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Title										= dialog_title;
        arg.DialogArgs.Message									= dialog_message;
        arg.DialogArgs.Exception								= remote_state.Exception;
        
        UpdateGuiNeeded?.Invoke(arg);
      }

      return remote_state.NoError;
    }

    private bool InitConnectionLoadData(AnalysisType analysis_type)
    {
      Console.WriteLine("Loading data from {0} ....", analysis_type.GetProductName());
      ShowCurrentState(string.Format(Catalog.GetString("Loading data from {0}"), analysis_type.GetProductName()), 500);

      // Loading runs per module; the overall check that any model class exists comes after all
      // modules in InitConnectionCheckLoadedData.
      RemoteState remote_state = SubstanceManager.LoadData(analysis_type);

      if (!remote_state.NoError)
      {
        string dialog_title			= string.Format(Catalog.GetString("No models loaded from {0}."), analysis_type.GetProductName());
        string dialog_message		= string.Format(Catalog.GetString("Loading {0} failed: {1}"),
                    analysis_type.GetProductName(), remote_state.Exception.Message);

        InitConnectionWithFinderReset();

        UpdateArgs arg													= UpdateArgs.GetReloadAllArg();
        arg.CursorState													= CursorState.Default;
        arg.AnimationType												= ProgramState.ServerConnectionFailed;
        arg.SplashScreenState										= SplashScreenState.Abort;
        arg.DialogArgs.StandardDialogType				= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Title										= dialog_title;
        arg.DialogArgs.Message									= dialog_message;
        arg.DialogArgs.Exception								= remote_state.Exception;
        
        UpdateGuiNeeded?.Invoke(arg);
      }

      return remote_state.NoError;
    }

    private bool InitConnectionCheckLoadedData()
    {
      Console.WriteLine("Check loaded data ....");
      ShowCurrentState(Catalog.GetString("Checking loaded models"), 500);

      // Loaded models are counted across all modules, so one module with models is enough.
      bool is_models_loaded = SubstanceManager.SubstancesCatalog.AllModelClasses.Count > 0;

      if (!is_models_loaded)
      {
        string dialog_title			= Catalog.GetString("No models loaded.");
        string dialog_message		= string.Format(
          Catalog.GetString("No models could be found for device {0}"), MeasurementManager.Finder.Serial);

        InitConnectionWithFinderReset();

        UpdateArgs arg													= UpdateArgs.GetReloadAllArg();
        arg.CursorState													= CursorState.Default;
        arg.AnimationType												= ProgramState.ServerConnectionFailed;
        arg.SplashScreenState										= SplashScreenState.Abort;
        arg.DialogArgs.StandardDialogType				= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Title										= dialog_title;
        arg.DialogArgs.Message									= dialog_message;
        
        UpdateGuiNeeded?.Invoke(arg);
      }

      return is_models_loaded;
    }
    
    private bool InitConnectionFinder()
    {
      Console.WriteLine("\tInitializing Finder ...");
      ShowCurrentState(Catalog.GetString("Initializing Finder"), 500);

      // The finder reports its own error title, message and exception, which are shown unchanged.
      if (!MeasurementManager.Finder.InitFinder())
      {
        InitConnectionWithFinderReset();

        UpdateArgs arg													= UpdateArgs.GetReloadAllArg();
        arg.CursorState													= CursorState.Default;
        arg.AnimationType												= ProgramState.DeviceConnectionFailed;
        arg.SplashScreenState										= SplashScreenState.Abort;
		    arg.DialogArgs.StandardDialogType				= StandardDialogType.ErrorDialog;
		    arg.DialogArgs.Title										= MeasurementManager.Finder.ErrorTitle;
		    arg.DialogArgs.Message									= MeasurementManager.Finder.ErrorMessage;
		    arg.DialogArgs.Exception								= MeasurementManager.Finder.Exception;

        UpdateGuiNeeded?.Invoke(arg);

		    return false;
      }

		  return true;
    }

    private bool InitConnectionWarmup()
    {
      Console.WriteLine("\tWarm-up ...");
      ShowCurrentState(Catalog.GetString("Checking temperature"), 500);

      // A warm-up failure does its own cleanup instead of InitConnectionWithFinderReset: it resets
      // the finder, clears Busy and stops the servers, but keeps the loaded substance data and the
      // installation entries.
      if (!MeasurementManager.Finder.PerformDeviceWarmup())
      {
        MeasurementManager.Finder.Reset();
        GlobalStates.Busy = false;
        SubstanceManager.StopServers();

        UpdateArgs arg													= UpdateArgs.GetReloadAllArg();
        arg.CursorState													= CursorState.Default;
        arg.AnimationType												= ProgramState.DeviceConnectionFailed;
        arg.SplashScreenState										= SplashScreenState.Abort;
        arg.DialogArgs.StandardDialogType				= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Title										= MeasurementManager.Finder.ErrorTitle;
        arg.DialogArgs.Message									= MeasurementManager.Finder.ErrorMessage;
        arg.DialogArgs.Exception								= MeasurementManager.Finder.Exception;

        UpdateGuiNeeded?.Invoke(arg);

		    return false;
      }

		  return true;
    }
    
    private void InitConnectionSetProfiles()
    {
      // Every profile, not just the current one, loads its cached data, with false passed to
      // LoadCacheData.
      foreach (ProfileSettings p in ProfileManager.AllProfiles.Values)
        p.LoadCacheData(false);
    }

    private void InitConnectionUpdateDocu()
    {
      // Remote PDFs for both analysis types are requested regardless of which modules are
      // available; the IsES20 flag is passed on.
      bool is_es20 = MeasurementManager.Finder.IsES20;

      SubstanceManager.LoadRemotePdfs(AnalysisType.Identification, is_es20);
      SubstanceManager.LoadRemotePdfs(AnalysisType.Quantification, is_es20);
    }

    private void InitConnectionSuccess()
    {
      // Without a current profile, the referencing directory is left as it is.
      if (ProfileManager.CurrentProfile != null)
        MeasurementManager.Finder.UpdateReferencingDir(ProfileManager.CurrentProfile);

      MeasurementManager.Finder.DeviceReadyState = Catalog.GetString("Ready");

      SaveConfig();
      
      // ConnectionSuccess is set here after the config has been saved; it is then set back to
      // false in InitConnection and Disconnect.
      GlobalStates.ConnectionSuccess = true;
      GlobalStates.Busy = false;

      var gui_args										= UpdateArgs.GetReloadAllArg();
      gui_args.CursorState									    = CursorState.Default;
      gui_args.SplashScreenState								= SplashScreenState.Finished;
      gui_args.StatusBarInfo									= new StatusBarInfo();
      gui_args.StatusBarInfo.State								      = Catalog.GetString("Ready");

      UpdateGuiNeeded?.Invoke(gui_args);
    }

    private void InitConnectionExit()
    {
      // A quit requested during the earlier steps closes the splash and starts Exit instead of
      // finishing the connection.
      if (MeasurementManager.Finder.QuitRequested)
      {
        var gui_args									= new UpdateArgs();
        gui_args.SplashScreenState						= SplashScreenState.Finished;
        UpdateGuiNeeded.Invoke(gui_args);

        Exit();
      }
    }

    /// <summary>
    /// Recomputes the flag from scratch. It is first cleared, then each profile gets the server's
    /// not-measurable model class added, and the flag turns true if any profile then has
    /// substances. The method is skipped while quitting or in a quantifier-only setup, which leaves
    /// the flag false. Finally the catalog refreshes the user-defined substances for the current
    /// model class, which is null when there is no current profile.
    /// </summary>
    private void InitNotMeasurableSubstances()
    {
      GlobalStates.HasNotMeasurableData = false;

      if (MeasurementManager.Finder.QuitRequested || GlobalStates.IsOnlyQuantifierModuleAvailable)
      {
        return;
      }

      foreach (var profile in ProfileManager.AllProfiles.Values)
      {
        profile.ModelExtension.Add(SubstanceManager.SubstancesCatalog.NotMeasurableModelClassFromServer, profile.ModelClassExtensionFilePath);

        if (profile.HasSubstances)
        {
          GlobalStates.HasNotMeasurableData = true;
        }
      }

      var current_model = ProfileManager.CurrentProfile?.ModelExtension.ModelClass;
      SubstanceManager.SubstancesCatalog.RefreshUserDefinedSubstances(current_model);
    }

    private void InitConnectionRemindForUpdate(AnalysisType analysis_type)
    {
		  if (analysis_type == AnalysisType.Identification && !GlobalStates.IsIdentModuleAvailable)
		    return;
		  
		  if (analysis_type == AnalysisType.Quantification && !GlobalStates.IsQuantifierModuleAvailable)
			  return;
		  
		  // When the module's release expiration lies in the past, the reminder dialog is shown.
		  // DontShowAgain is read right after the invoke, so ticking it moves the next reminder
		  // one month from now.
		  var remote_settings = SubstanceManager.GetRemoteSettings(analysis_type);
		  
      if (remote_settings.ReleaseExpirationTime < DateTime.Now)
      {
        var update_arg = new UpdateArgs
        {
          DialogArgs =
          {
            ApoDialogType	= GuiControl.ApoDialogType.RemindForUpdate,
            AnalysisType		= analysis_type
          }
        };

        UpdateGuiNeeded?.Invoke(update_arg);

        if (update_arg.DialogArgs.DontShowAgain)
          remote_settings.ReleaseExpirationTime = DateTime.Now.AddMonths(1);
      }
    }

    /// <summary>
    /// Any exception from a connection step ends here: the finder, substance data and servers are
    /// reset, Busy is cleared and the error is shown with the splash aborted.
    /// </summary>
    private void InitConnectionError(Exception ex)
    {
	    InitConnectionWithFinderReset();
      GlobalStates.Busy = false;
      SubstanceManager.StopServers();

      var arg										= UpdateArgs.GetReloadAllArg();
      arg.SplashScreenState						= SplashScreenState.Abort;
      arg.CursorState								= CursorState.Default;
      arg.DialogArgs.StandardDialogType			= StandardDialogType.ErrorDialog;
      arg.DialogArgs.Title						= Catalog.GetString("Error");
      arg.DialogArgs.Message					= string.Format(Catalog.GetString("Error initializing Apo-Ident: {0}"), ex.Message);
      arg.DialogArgs.Exception					= ex;

      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Shared cleanup for failed connection steps: it clears substance data, rebuilds the
    /// not-measurable data, stops the servers, resets the finder, clears Busy and hands
    /// analysis_type to RemoveInstallation. Callers without a particular module use the default
    /// Invalid.
    /// </summary>
    private void InitConnectionWithFinderReset(AnalysisType analysis_type = AnalysisType.Invalid)
    {
	    SubstanceManager.Clear();

      InitNotMeasurableSubstances();
      
      SubstanceManager.StopServers();
      MeasurementManager.Finder.Reset();

      GlobalStates.Busy = false;
      GlobalStates.RemoveInstallation(analysis_type);
    }

    /// <summary>
    /// A new device starts Connect only if no other critical-zone work is running; otherwise the
    /// event is dropped.
    /// </summary>
    private void OnDeviceAdded(object sender, EventArgs e)
    {
      Task.Run(() =>
      {
        if (!ProgramSync.IsCriticalZoneEntered)
        {
          ProgramSync.EnterCriticalZone();
          Connect();
          ProgramSync.LeaveCriticalZone();
        }
      });
    }

    /// <summary>
    /// Sends the status text and then blocks the calling thread for delay milliseconds, so each
    /// connection step adds that pause to Connect.
    /// </summary>
    private void ShowCurrentState(string state, int delay = 500)
    {
      var arg						    = new UpdateArgs();
      arg.StatusBarInfo				= new StatusBarInfo();
      arg.StatusBarInfo.State	= state;

      UpdateGuiNeeded?.Invoke(arg);

      System.Threading.Thread.Sleep(delay);
    }

    private void OnDeviceRemoved(object sender, EventArgs e)
    {
      Task.Run(() =>
      {
        ProgramSync.EnterCriticalZone();
        RemoveDevice();
        ProgramSync.LeaveCriticalZone();
      });
    }

    private void RemoveDevice()
    {
      // Acts only when connected and no quit is pending. It closes windows, disconnects, clears
      // Busy and shows a ConnectionLost error, then returns to substance input, which in the
      // disconnected state depends on the profile data.
      if (GlobalStates.QuitRequested)
        return;

      if (!GlobalStates.ConnectionSuccess)
        return;

      var action_arg = new ApoActionArg { Action = ApoActionType.CloseWindows };
      ActionNeeded?.Invoke(action_arg);

      Disconnect();

      GlobalStates.Busy = false;

      var arg                           = new UpdateArgs();
      arg.DialogArgs.StandardDialogType = StandardDialogType.ErrorDialog;
      arg.DialogArgs.Title              = Catalog.GetString("Device removed");
      arg.DialogArgs.Message            = Catalog.GetString("Device is not connected. Please check in the Windows Device Manager if the device can be found.");
      arg.CursorState                   = CursorState.Default;
      arg.AnimationType                 = ProgramState.ConnectionLost;

      UpdateGuiNeeded?.Invoke(arg);

      SetReadyForSubstanceInput();
    }

    private void OnConnectionSettingsChanged(object sender, EventArgs e)
    {
      Task.Run(() =>
      {
        ProgramSync.EnterCriticalZone();

        // Reconnects when not connected or when connected to a remote device, and never when
        // quitting, unless the ident module settings have changes, which forces a reconnect. In
        // that forced case InitConnection itself stops at once if a quit is pending.
        bool reconnect = !GlobalStates.ConnectionSuccess || MeasurementManager.Finder.Device.Info.IsRemote;

        if (GlobalStates.QuitRequested)
          reconnect = false;

        if (IdentModuleSettings.HasChanges)
          reconnect = true;

        if (reconnect)
        {
          Disconnect();
          Connect();
        }

        ProgramSync.LeaveCriticalZone();
      });
    }

    /// <summary>
    /// Clears the section managers from protocol down to pharmacy, marks the connection lost, stops
    /// the servers, rebuilds the not-measurable data and reloads the GUI with empty device info.
    /// </summary>
    private void Disconnect()
    {
      ProtocolManager.Clear();
      ResultManager.Clear();
      MeasurementManager.Clear();
      SpecimenManager.Clear();
      GenericSpecimenManager?.Clear();
      SubstanceManager.Clear();
      PharmacyManager.Clear();

      GlobalStates.ConnectionSuccess = false;

      SubstanceManager.StopServers();

      InitNotMeasurableSubstances();

      var arg           = UpdateArgs.GetReloadAllArg();
      arg.StatusBarInfo = new StatusBarInfo { DeviceInfoText = string.Empty };

      UpdateGuiNeeded?.Invoke(arg);
    }
    #endregion


    #region - HighLevel-Control -
    /// <summary>
    /// Gets or sets a value indicating whether this instance is release mode.
    /// </summary>
    private bool IsReleaseMode { get; set; }

    /// <summary>
    /// Set once in InitGlobalStates and shared by all section managers built after it.
    /// </summary>
    public GlobalStates GlobalStates { get; private set; }

    /// <summary>
    /// Gets or sets the <see cref="Obrinex.ApoIdentCore.AppControl"/> configuration.
    /// </summary>
    public Configurations Config { get; set; } 

    /// <summary>
    /// Gets GUI settings.
    /// </summary>
    public GuiSettings GuiSettings
    {
      get { return Config.GuiSettings; }
    }

    /// <summary>
    /// Gets label printer settings.
    /// </summary>
    public LabelPrinterSettings LabelPrinterSettings
    {
      get { return Config.LabelPrinterSettings; }
    }
    
    /// <summary>
    /// Gets profile manager.
    /// </summary>
    public ProfileManager ProfileManager
    {
      // These accessors read Config on every call, so they always reflect the configuration object
      // assigned at that moment.
      get
      {
        return Config.ProfileManager;
      }
    }
    
    /// <summary>
    /// Gets ident module settings.
    /// </summary>
    public IdentModuleSettings IdentModuleSettings
    {
      get { return Config.IdentModuleSettings; }
    }

    /// <summary>
    /// Gets quantifier module settings.
    /// </summary>
    public QuantifierModuleSettings QuantifierModuleSettings
    {
      get { return Config.QuantifierModuleSettings; }
    }
    
    /// <summary>
    /// Gets the software upgrade settings.
    /// </summary>
    public SoftwareUpgradeSettings SoftwareUpgradeSettings
    {
      get { return Config.SoftwareUpgradeSettings; }
    }

    /// <summary>
    /// Gets the current paper sizes possible
    /// </summary>
    public Dictionary<string, PaperSize> CurrentPaperSizes { get; set; }
    
    /// <summary>
    /// Gets and sets identifier of main thread.
    /// </summary>
    public int MainThreadId { get; private set; }

    /// <summary>
    /// Gets and sets the locale type of ApoIdent.
    /// </summary>
    public CatalogLocale.LocaleType Locale { get; set; }

    public ApoIdentFileSystem FileSystem { get; private set; } 
    
    public static ConfigurationPathManager ConfigurationPathManager { get; set; } 
    
    private ProcessControl ProgramSync { get; set; }

    /// <summary>
	  /// Exits application.
	  /// </summary>
	  public void QuitApplication()
	  {
	    // Exit runs on a background task so the calling thread is not blocked by the exit
	    // sequence.
	    Task.Run(() =>
	    { 
        Exit();
      });
	  }

    public Obrinex.ApoIdentCore.SectionManager.Measurement.IMeasurementManager MeasurementManager { get; set; } 
    
    public GuiActionSync GuiActionSync { get; private set; }

    private	SyncControl GuiSyncControl { get; set; }

    private DevelopmentSupport DevelopmentSupport { get; set; }
    
    /// <summary>
    /// Runs only until ProgramExitCalled is set. ExitContiueAction is set to true before EndExit,
    /// so handlers of the BeginExit action can set it back to false to cancel.
    /// </summary>
    private void Exit(bool silent = false)
	  {
      if (GlobalStates.ProgramExitCalled)
	    {
	      return;
	    }

      GlobalStates.SilentExit = silent;
      GlobalStates.ExitContiueAction = true;

      EndExit();
    }

    /// <summary>
    /// BeginExit is raised first. If a handler clears ExitContiueAction, the exit stops and
    /// ProgramExitCalled stays false, so a later Exit can try again. Otherwise it marks the exit,
    /// requests the quit, shows busy, raises ContinueExit, disconnects, saves the config, stops the
    /// servers (errors only printed) and raises EndExit.
    /// </summary>
    private void EndExit()
    {
      var info_arg = new ApoActionArg
      {
        Action = ApoActionType.BeginExit
      };

      ActionNeeded?.Invoke(info_arg);

      if (!GlobalStates.ExitContiueAction)
      {
        return;
      }

      GlobalStates.ProgramExitCalled = true;
      RequestQuit();

      GlobalStates.Busy = true;

      var update_arg = new UpdateArgs
      {
        AnimationType = ProgramState.Working,
        CursorState = CursorState.Busy
      };

      UpdateGuiNeeded?.Invoke(update_arg);

      var end_arg = new ApoActionArg
      {
        Action = ApoActionType.ContinueExit
      };

      ActionNeeded?.Invoke(end_arg);

      Disconnect();

      SaveConfig();

      try
      {
        SubstanceManager.StopServers();
      }
      catch (Exception ex)
      {
        Console.WriteLine("Failed to terminate server: " + ex.Message);
      }

      var exit_arg = new ApoActionArg
      {
        Action = ApoActionType.EndExit
      };

      ActionNeeded?.Invoke(exit_arg);
    }
    #endregion


    #region - GlobalStates -
    /// <summary>
    /// Created only once. The three handlers are attached before the initial values are assigned.
    /// </summary>
    private void InitGlobalStates()
    {
      Console.WriteLine($"Start: {nameof(AppControl)}.{nameof(InitGlobalStates)}()");

      // since all methods use the shared GlobalStates, it is only instantiated once
      if (GlobalStates == null)
      {
        Console.WriteLine("this.GlobalStates = new GlobalStates();");

        GlobalStates = new GlobalStates();

        Console.WriteLine(" this.GlobalStates.BusyStateChanged += this.OnBusyStateChanged;");

        GlobalStates.BusyStateChanged += OnBusyStateChanged;
        GlobalStates.TopLevelWindowStateChanged += OnTopLevelWindowStateChanged;
        GlobalStates.QuitRequestedStateChanged += OnQuitRequestedStateChanged;

        GlobalStates.QuitRequested = false;
        GlobalStates.Busy = false;
        GlobalStates.IsTopLevelWindow = false;
      }

      Console.WriteLine($"End: {nameof(AppControl)}.{nameof(InitGlobalStates)}()");
    }

    /// <summary>
    /// The finder button conditions mirror global states. The handlers that check
    /// MeasurementManager for null skip while it does not exist yet, as during the constructor
    /// before InitMeasurementManager.
    /// </summary>
    private void OnBusyStateChanged(object sender, EventArgs e)
    {
      if (MeasurementManager != null)
        MeasurementManager.Finder.FinderButton.FinderButtonState.IsMainWindowNotBusy.IsActive = !(sender as GlobalStates).Busy;
    }

    private void OnQuitRequestedStateChanged(object sender, EventArgs e)
    {
      if (MeasurementManager != null)
        MeasurementManager.Finder.FinderButton.FinderButtonState.IsNoQuitRequested.IsActive = !(sender as GlobalStates).QuitRequested;
    }
    
    private void OnTopLevelWindowStateChanged(object sender, EventArgs e)
    {
      if (MeasurementManager != null)
        MeasurementManager.Finder.FinderButton.FinderButtonState.IsMainWindowTopLevel.IsActive = (sender as GlobalStates).IsTopLevelWindow;
    }

    private void OnNirMeasurableStateChanged(object sender, EventArgs e)
    {
      if (MeasurementManager != null)
        MeasurementManager.Finder.FinderButton.FinderButtonState.IsSubstanceNirMeasurable.IsActive = (sender as SubstancesCatalog).IsSelectedSubstanceNirMeasurable;
    }

    private void OnSubstanceSelectionStateChanged(object sender, EventArgs e)
    {
      var is_active = (sender as SubstancesCatalog).IsSubstanceSelected;
      MeasurementManager.Finder.FinderButton.FinderButtonState.IsSubstanceSelected.IsActive = is_active;
    }

    /// <summary>
    /// The condition is active while the protocol's data exchange has not succeeded.
    /// </summary>
    private void OnDataExchangeSuccessStateChanged(object sender, EventArgs e)
    {
      var is_active = !ProtocolManager.DataExchangeSuccess;
      MeasurementManager.Finder.FinderButton.FinderButtonState.IsDataExchangeNotFinished.IsActive = is_active;
    }
    #endregion


    #region - CompleteQuantification -
    /// <summary>
    /// True when the selected model class has a PlsnApplication with a SampleForm; any null along
    /// the chain gives false.
    /// </summary>
    internal bool IsGenericQuantification =>
      SubstanceManager?.SubstancesCatalog?.ModelClass?.PlsnApplication?.SampleForm != null;
    #endregion


    #region - Misc -
    /// <summary>
    /// The animation is set only while no result exists. The default is MeasuringQuantification for
    /// generic quantification and MeasuringCannabis otherwise; identification overrides it with
    /// MeasuringSolid, or MeasuringInsert when the insert is active.
    /// </summary>
    private void OnFinderChanged(object sender, EventArgs e)
    {
      var gui_arg               = new UpdateArgs { Measuring = UpdateCategory.Reset };

      if (!ResultManager.AnalysisResultExists)
      {
        var program_state       = IsGenericQuantification ?
          ProgramState.MeasuringQuantification :
          ProgramState.MeasuringCannabis;

        if (SubstanceManager.SubstancesCatalog.AnalysisType == AnalysisType.Identification)
        {
          program_state         = ProgramState.MeasuringSolid;

          if (MeasurementManager.Finder.IsInsertActive)
          {
            program_state       = ProgramState.MeasuringInsert;
          }
        }

        gui_arg.AnimationType   = program_state;
      }

      UpdateGuiNeeded?.Invoke(gui_arg);
    }

    private void OnDeviceReadyStateChanged(object sender, EventArgs e)
    {
      var gui_arg						= new UpdateArgs();
      gui_arg.StatusBarInfo				= new StatusBarInfo();
      // The sender is the status text itself.
      gui_arg.StatusBarInfo.State		= (sender as string);

      UpdateGuiNeeded?.Invoke(gui_arg);
    }

    private void OnAverageSet(object sender, EventArgs e)
    {
      var actionArg = new ApoActionArg
      {
        Action = ApoActionType.UpdateProperties
      };

      ActionNeeded?.Invoke(actionArg);
    }

    private void OnDeviceTypeDetected(object sender, EventArgs e)
    {
      // Builds the status text as product name, serial and connection type separated by " | ".
      var finder = (sender as CombinedFinder);
      string status = $"{finder.ProductName} | {finder.Serial} | {finder.ConnectionType}";
      var gui_arg						= new UpdateArgs();
      gui_arg.StatusBarInfo				= new StatusBarInfo();
      gui_arg.StatusBarInfo.DeviceInfoText = status;

      UpdateGuiNeeded?.Invoke(gui_arg);
    }

    private void OnWarmupStateChanged(object sender, EventArgs e)
    {
      // Begin starts the warm-up splash and WarmingUp sends progress with current and minimum
      // temperature; any other state sends an update with nothing set.
      var warmup = (sender as DeviceWarmup);
      var gui_arg = new UpdateArgs();
      
      switch (warmup.State)
      {
        case WarmupState.Begin:
          gui_arg.SplashScreenState   = SplashScreenState.StartWarmup;
          break;

        case WarmupState.WarmingUp:
          gui_arg.SplashScreenState   = SplashScreenState.WarmupProgress;
          gui_arg.StatusBarInfo       = new StatusBarInfo
          {
            Progress = warmup.Fraction,
            WarmupCurrentTemperature = warmup.CurrentTemperature,
            WarmupMinTemperature = warmup.MinTemperature
          };
          break;
          
        default:
          break;
      }

      UpdateGuiNeeded?.Invoke(gui_arg);
    }

    private void OnWarmupQuitRequested(object sender, EventArgs e)
    {
      // A quit during warm-up sets the warm-up state to Finished.
      if (MeasurementManager.Finder.QuitRequested)
        MeasurementManager.Finder.Warmup.State = WarmupState.Finished;
    }

    public void OnRecalibrationTimeUpdated(object sender, EventArgs e)
    {
      var warmup_arg = new UpdateArgs
      {
        Measuring = UpdateCategory.SpecialCases,
        RecalibrationTimeLeft = (sender as RecalibrationTimer).TimeLeft
      };

      UpdateGuiNeeded?.Invoke(warmup_arg);
    }

    private void OnRecalibrationCycleFinished(object sender, EventArgs e)
    {
      var update_arg = new UpdateArgs
      {
        Measuring = UpdateCategory.Reset
      };

      // The measuring animation is restored only while no analysis result is shown.
      if (!ResultManager.AnalysisResultExists)
      {
        update_arg.AnimationType = MeasurementManager.GetMeasuringState();
      }

      UpdateGuiNeeded?.Invoke(update_arg);
    }

    private void OnMeasuringStateChanged(object sender, EventArgs e)
    {
      var update_arg = new UpdateArgs
      {
        Measuring = UpdateCategory.Sensitives
      };

      UpdateGuiNeeded?.Invoke(update_arg);
    }
    
    /// <summary>
    /// The seven measuring actions (solid, cannabis, quantification, fluid, both transflectance
    /// kinds and insert) run ExecuteMeasurement on this thread. Every other action only copies
    /// IsExecuting into Busy and updates the GUI.
    /// </summary>
    private void OnMeasuringProgressed(MeasurementInfo measuring_arg, bool need_before_check)
    {
      var gui_arg               = UpdateArgs.GetResetArg();
      gui_arg.AnimationType		  = measuring_arg.MeasurementAction;
      gui_arg.CursorState		    = measuring_arg.IsExecuting ? CursorState.Busy : CursorState.Default;
      gui_arg.IsMeasuring       = measuring_arg.IsExecuting;

		  if ((measuring_arg.MeasurementAction == ProgramState.MeasuringSolid) ||
		      (measuring_arg.MeasurementAction == ProgramState.MeasuringCannabis) ||
		      (measuring_arg.MeasurementAction == ProgramState.MeasuringQuantification) ||
          (measuring_arg.MeasurementAction == ProgramState.MeasuringFluid)       ||
          (measuring_arg.MeasurementAction == ProgramState.MeasuringTransflectance) ||
          (measuring_arg.MeasurementAction == ProgramState.MeasuringTransflectanceAu) ||
		      (measuring_arg.MeasurementAction == ProgramState.MeasuringInsert))
		  {
			  gui_arg.IsMeasuring     = true;
			  ExecuteMeasurement(gui_arg, need_before_check);
      }
      else
      {
        GlobalStates.Busy = measuring_arg.IsExecuting;
        UpdateGuiNeeded?.Invoke(gui_arg);
      }
    }

    /// <summary>
    /// Runs inside the critical zone. If the last identification was positive, the protocol save
    /// check can end the call here; the lambda then discards the old data and restarts through the
    /// finder button. Otherwise the old data are discarded and the measurement loop runs until it
    /// is done or referencing is aborted.
    /// </summary>
    private void ExecuteMeasurement(UpdateArgs arg, bool need_before_check)
    {
      try
      {
        ProgramSync.EnterCriticalZone();

		    if (ResultManager.WasLastIdentificationPositive)
		    {
			    if (!ProtocolManager.CheckProtocolSaveState(this, () =>
			    {
			      MeasurementManager.DiscardMeasurement();
			      ResultManager.DiscardResult();
			      ProtocolManager.DiscardReport();
			      
			      StartMeasuringCycleByGuiButton(false);
			    }))
			      return;
        }

        MeasurementManager.DiscardMeasurement();
        ResultManager.DiscardResult();
        ProtocolManager.DiscardReport();

        GlobalStates.Busy = true;
        var done = false;
        var counter = 0;
        var animation_type = arg.AnimationType;
        var is_fluid_measurement = animation_type == ProgramState.MeasuringFluid;
        var is_trans_measurement = animation_type == ProgramState.MeasuringTransflectance ||
          animation_type == ProgramState.MeasuringTransflectanceAu;

        // The incoming arg is shown first. Afterwards arg is reused as an error template whose
        // message has a {0} slot that the catch blocks fill through string.Format.
        UpdateGuiNeeded?.Invoke(arg);
        arg = UpdateArgs.GetResetArg();
        arg.DialogArgs.Message = Catalog.GetString("Error while acquiring spectrum: {0}");
        arg.CursorState = CursorState.Default;
        arg.DialogArgs.Title = Catalog.GetString("Error while acquiring spectrum");

        // Each pass sets done to true; only a MaxIterationNumberException on the first pass
        // (counter 0) clears it again, so the loop runs at most twice. For example, two such
        // exceptions in a row give counter 2 and a MeasuringFailed dialog.
        while (!done && !MeasurementManager.ReferenceControl.IsAborted)
        {
          done = true;

          try
          {
            MeasurementManager.Finder.SwitchFinder();

            // In test mode only the Report flag acts: it loads the test spectrum, treats the run
            // as non-transflectance and analyses it. Test mode without Report only switches the
            // finder.
            if (DevelopmentSupport.IsTestMode)
            {
              if (DevelopmentSupport.Mode.HasFlag(DevelopmentMode.Report))
              {
                is_trans_measurement = false;
                MeasurementManager.SetTestSpectrum(DevelopmentSupport.TestSpectrum);
                ResultManager.Analyse(MeasurementManager.ProcessedSpectrum);
              }
            }
            else if (!is_trans_measurement)
            {
              MeasurementManager.AcquireSpectrum(is_fluid_measurement, need_before_check);
              ResultManager.Analyse(MeasurementManager.ProcessedSpectrum);
            }
            else
            {
              // Transflectance only acquires the reference spectrum here; there is no analysis
              // step.
              MeasurementManager.AcquireTransflectance();
            }
          }
          catch (InvalidTransflectReferenceException ex)
          {
            arg.AnimationType = ProgramState.TransflectanceFailed;
            arg.DialogArgs.StandardDialogType = StandardDialogType.ErrorDialogWithHelp;
            arg.DialogArgs.Exception = ex;
            arg.DialogArgs.EventHandler = HandleTransflectanceError;
            arg.DialogArgs.Title = Catalog.GetString("Error while acquiring transflectance");
            // This message has no {0} slot and replaces the template text completely.
            arg.DialogArgs.Message = Catalog.GetString("Always start by applying a clean sample cup and Transflectance Insert (feet down). Information on how to perform the measurement can be found in the Operating Manual under Help.\n\nClick Reset and repeat the Transflectance Reference measurement.");
          }
          catch (BlackReferenceException ex)
          {
            arg.AnimationType = ProgramState.BlackFailed;
            arg.DialogArgs.StandardDialogType = StandardDialogType.ErrorDialogWithHelp;
            arg.DialogArgs.Exception = ex;
            arg.DialogArgs.EventHandler = HandleBlackReferenceError;
            arg.DialogArgs.Title = Catalog.GetString("Error acquiring Black Reference");
            arg.DialogArgs.Message = string.Format(arg.DialogArgs.Message, ex.Message);
          }
          catch (WhiteReferenceException ex)
          {
            arg.AnimationType = ProgramState.WhiteFailed;
            arg.DialogArgs.StandardDialogType = StandardDialogType.ErrorDialogWithHelp;
            arg.DialogArgs.Exception = ex;
            arg.DialogArgs.EventHandler = HandleWhiteReferenceError;
            arg.DialogArgs.Title = Catalog.GetString("Error acquiring White Reference");
            arg.DialogArgs.Message = string.Format(arg.DialogArgs.Message, ex.Message);
          }
          catch (MaxIterationNumberException ex)
          {
            if (counter == 0)
            {
              done = false;
            }
            else
            {
              arg.AnimationType = ProgramState.MeasuringFailed;
              arg.DialogArgs.StandardDialogType = StandardDialogType.ErrorDialog;
              arg.DialogArgs.Exception = ex;
              arg.DialogArgs.Message = string.Format(arg.DialogArgs.Message, ex.Message);
            }

            counter++;
          }
          catch (InvalidDistanceException ex)
          {
            arg.AnimationType = ProgramState.MeasuringFailed;
            arg.DialogArgs.StandardDialogType = StandardDialogType.ErrorDialog;
            arg.DialogArgs.Exception = ex;
            arg.DialogArgs.Message = string.Format(arg.DialogArgs.Message, Catalog.GetString("Sample spectrum is invalid."));
          }
          catch (Exception ex)
          {
            // Fluid measurements reset the recalibration timestamp and non-transflectance runs
            // save the failed sample spectrum. A NullReferenceException gets a fixed text instead
            // of its own message.
            if (is_fluid_measurement)
              MeasurementManager.Finder.ResetRecalibrationTimestamp();

            if (!is_trans_measurement)
              MeasurementManager.SaveErrorSampleSpectrum();

            arg.AnimationType = ProgramState.MeasuringFailed;
            arg.DialogArgs.StandardDialogType = StandardDialogType.ErrorDialog;
            arg.DialogArgs.Exception = ex;

            if (ex is NullReferenceException)
            {
              arg.DialogArgs.Message = string.Format(arg.DialogArgs.Message, "An invalid spectrum was returned.");
            }
            else
            {
              arg.DialogArgs.Message = string.Format(arg.DialogArgs.Message, ex.Message);
            }
          }
          finally
          {
            // The finder is set idle after every pass, whether it succeeded or failed.
            MeasurementManager.Finder.Idle();
          }
        }
        
        // Outcomes are checked in this order: an abort or a declined continue wins, then success
        // (the dialog type is still unset), then an error. The error branches above are what set
        // a dialog type.
        if (MeasurementManager.ReferenceControl.IsAborted || !MeasurementManager.ContinueAction)
		    {
			    HandleMeasuringAbort(arg);
        }
        else if (arg.DialogArgs.StandardDialogType == StandardDialogType.NoDialog)
        {
          HandleMeasuringSuccess(is_trans_measurement);
        }
        else
        {
          HandleMeasuringError(arg);
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("Unexpected error while aborting measuring: {0}", ex);
      }
      finally
      {
        // Also runs when the protocol save check returned early, so the critical zone is always
        // left.
        ProgramSync.LeaveCriticalZone();
      }
    }

    /// <summary>
    /// Handles the measuring success depending on the sample type.
    /// </summary>
    /// <param name="is_transflectance">If set to <c>true</c> is transflectance.</param>
    public void HandleMeasuringSuccess(bool is_transflectance)
    {
      // A transflectance success starts the recalibration timer and goes to the fluid animation.
      // Any other success picks the protocol animation by completeness and runs the identification
      // or quantification result check.
      GlobalStates.Busy   = false;
      
      var gui_arg         = UpdateArgs.GetResetArg();
      gui_arg.CursorState	= CursorState.Default;
      
      if (is_transflectance)
      {
        MeasurementManager.ActivateRecalibrationTimer();
        gui_arg.AnimationType = ProgramState.MeasuringFluid;
      }
      else
      {
        if (ProtocolManager.IsComplete)
        {
          gui_arg.AnimationType	= ProgramState.ReadyForProtocolCreation;
        }
        else
        {
          gui_arg.AnimationType	= ProgramState.ReadyForProtocolInput;
        }

        if (ResultManager.AnalysisType != AnalysisType.Quantification)
        {
          ResultManager.CheckIdentificationResult();
        }
        else
        {
          ResultManager.CheckQuantificationResult();
        }
      }
			
      UpdateGuiNeeded?.Invoke(gui_arg);
    }

    private void HandleMeasuringAbort(UpdateArgs arg)
    {
      // Clears the measurement and the result, sets WasLastIdentificationPositive to true and
      // resets the recalibration timestamp before the dialog is chosen.
      MeasurementManager.DeactivateRecalibrationTimer();
      MeasurementManager.DiscardMeasurement();
      ResultManager.DiscardResult();
      ResultManager.WasLastIdentificationPositive = true;

      MeasurementManager.Finder.ResetRecalibrationTimestamp();

      Catalog.GetString("Recalibration procedure was not finished. Please repeat the measurement.");
      
      GlobalStates.Busy		            = false;
      
	    // When ContinueAction is false, the user declined in the additional-test dialog; that is
	    // not an error, so no dialog is shown.
	    if (MeasurementManager.ContinueAction)
	    {
		    arg.DialogArgs.StandardDialogType	= StandardDialogType.ErrorDialog;
		    arg.DialogArgs.Title								= Catalog.GetString("Referencing aborted");
	    }
	    else
	    {
		    arg.DialogArgs.StandardDialogType	= StandardDialogType.NoDialog;
	    }

      ResultManager.ResetAdditionalTests();

      // The animation returns to whatever measuring state the manager reports.
      arg.AnimationType				= MeasurementManager.GetMeasuringState();
      arg.CursorState				= CursorState.Default;

      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Does the same cleanup as the abort path, except the timestamp reset, and then shows the
    /// error dialog prepared by the catch blocks.
    /// </summary>
    private void HandleMeasuringError(UpdateArgs arg)
    {
      MeasurementManager.DeactivateRecalibrationTimer();
      MeasurementManager.DiscardMeasurement();
      ResultManager.DiscardResult();
      ResultManager.WasLastIdentificationPositive  = true;

      GlobalStates.Busy = false;

      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Help handlers of the reference error dialogs; each opens its own bundled PDF.
    /// </summary>
    private void HandleTransflectanceError(object sender, EventArgs e)
    {
      DocumentManager.ShowPDF("error_transflectance_reference.pdf");
    }

    private void HandleBlackReferenceError(object sender, EventArgs e)
    {
      DocumentManager.ShowPDF("error_black_reference.pdf");
    }

    private void HandleWhiteReferenceError(object sender, EventArgs e)
    {
      DocumentManager.ShowPDF("error_white_reference.pdf");
    }

    /// <summary>
    /// Only for quantification. It resets the additional tests and asks the GUI for the
    /// measuring-variant dialog, with a callback that stores the entered text and evaluation, marks
    /// them confirmed and saves the profile cache. ContinueAction is set to false after the dialog
    /// update, whatever the callback did.
    /// </summary>
    private void OnBeforeMeasuringStarted(object sender, EventArgs a)
    {
      if (ResultManager.AnalysisType != AnalysisType.Quantification)
	      return;
	    
		  ResultManager.ResetAdditionalTests();

      var arg = new UpdateArgs
      {
        DialogArgs =
				{
					ApoDialogType	= GuiControl.ApoDialogType.AdditionalDocumentationMeasuring
				},

        StarteCannabisMeasuring = (protocol_text, protocol_customer_evaluation) =>
        {
          ResultManager.CurrentAdditionalTest.CurrentValue = protocol_text;
          ResultManager.CurrentAdditionalTest.CustomerEvalution = protocol_customer_evaluation;
          ResultManager.CurrentAdditionalTest.QuantificationConfirmed = true;
          ResultManager.CurrentAdditionalTest.InsertIntoProtocol		= true;

          ProfileManager.CurrentProfile.SaveCacheData();
        }
      };

      UpdateGuiNeeded?.Invoke(arg);

      MeasurementManager.ContinueAction = false;
    }

    public void StartMeasuring()
    {
      // Only for quantification, and only until the quantification has been confirmed; after that
      // the dialog is not shown again.
      if (ResultManager.AnalysisType != AnalysisType.Quantification)
	      return;
	    
		  if (ResultManager.CurrentAdditionalTest.QuantificationConfirmed)
			  return;

		  ResultManager.ResetAdditionalTests();
    
      var arg = new UpdateArgs
      {
        DialogArgs =
        {
          ApoDialogType = GuiControl.ApoDialogType.AdditionalTest
        }
      };
      
      UpdateGuiNeeded?.Invoke(arg);
    }

    public void EndStartMeasuring(string protocol_text, bool protocol_customer_evaluation)
    {
      ResultManager.AdditopalTestField.Entry		            = protocol_text;
      ResultManager.CustomerEvaluationField.Entry		        = protocol_customer_evaluation;
	    ResultManager.CurrentAdditionalTest.QuantificationConfirmed	= true;

      ProfileManager.CurrentProfile.SaveCacheData();

		  // QuantificationConfirmed has just been set to true, so ContinueAction becomes true
		  // here.
		  MeasurementManager.ContinueAction = ResultManager.CurrentAdditionalTest.QuantificationConfirmed;
    }
    #endregion


	  #region - MissedSpectraWriter -
    /// <summary>
    /// Resets all references.
    /// </summary>
    public void ResetReferences()
    {
      // Resets every reference and stops the recalibration timer; the measuring animation is
      // restored only while no result exists.
      try
      {
        MeasurementManager.Finder.ResetAllReferences();
        MeasurementManager.DeactivateRecalibrationTimer();

        var arg								= UpdateArgs.GetResetArg();
        
        if (!ResultManager.AnalysisResultExists)
        {
          arg.AnimationType	= MeasurementManager.GetMeasuringState();
        }

        UpdateGuiNeeded?.Invoke(arg);
      }
      catch (Exception e)
      {
        var arg								= new UpdateArgs();
        arg.DialogArgs.StandardDialogType	= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Exception			= e;
        arg.DialogArgs.Message				= string.Format(Catalog.GetString("Cannot reset references: {0}"), e.Message);

        UpdateGuiNeeded?.Invoke(arg);
      }
    }

	  /// <summary>
	  /// Starts check protocol save state.
	  /// </summary>
	  /// <returns><c>true</c> if operation finish normal, otherwise <c>false</c>.</returns>
	  public bool StartCheckProtocolSaveState()
	  {
      return ProtocolManager.StartCheckProtocolSaveState(this);
	  }
	  
	  /// <summary>
	  /// Ends check protocol save state.
	  /// </summary>
	  /// <param name="result"><c>True</c> if start measure is required, otherwise <c>false</c>.</param>
	  /// <returns><c>true</c> if operation finish normal, otherwise <c>false</c>.</returns>
	  public bool EndCheckProtocolSaveState(DialogRespnseType result)
	  {
      return ProtocolManager.EndCheckProtocolSaveState(this, result);
	  }
    #endregion


	  #region - PharmacyDatabaseMaintenanceManager -
    /// <summary>
    /// Renames the user config.
    /// </summary>
    /// <param name="new_user_config_name">The new user config name.</param>
    public void RenameUserConfig(string new_user_config_name)
    {
      // Renaming re-keys the profile: the old key is removed, the name is changed, the profile is
      // added under the new key, then ChangeProfile runs for it and every GUI section is
      // refreshed.
      string old_profile_name = ProfileManager.CurrentProfile.Name;
	    var current_profile = ProfileManager.CurrentProfile;
	    
      ProfileManager.AllProfiles.Remove(old_profile_name);
	    
		  current_profile.Name = new_user_config_name;
      ProfileManager.AllProfiles.Add(new_user_config_name, current_profile);
      
      // ChangeProfile returns before its background work ends, so both this full refresh and the
      // one from ChangeProfile reach the GUI.
      ChangeProfile(ProfileManager.CurrentProfile.Name);

      UpdateGuiNeeded?.Invoke(new UpdateArgs
      {
        Pharmacy                  = UpdateCategory.All,
        Substance                 = UpdateCategory.All,
        Specimen                  = UpdateCategory.All,
        Result                    = UpdateCategory.All,
        Menu                      = UpdateCategory.All,
        Measuring                 = UpdateCategory.All,
        Protocol                  = UpdateCategory.All
      });
    }

    /// <summary>
    /// Asks the GUI to reload the specimen section values.
    /// </summary>
    public void TriggerUpdate()
    {
      var gui_args = new UpdateArgs();
      gui_args.Specimen = UpdateCategory.SetValues;
	    
	    UpdateGuiNeeded?.Invoke(gui_args);

    }
    #endregion


    #region - Software Upgrade -
    /// <summary>
    /// Initializes the software update.
    /// </summary>
    public void InitSoftwareUpgrade()
    {
      // On other platforms no upgrader is created, and CheckSoftwareUpgrades and
      // InstallSoftwareUpgrades do nothing. On Windows, InitSoftwareUpgrade must run before those
      // two.
      if (System.OperatingSystem.IsWindows())
      {
        WindowsUpgrader = new SoftwareUpgradeWindows(Config.SoftwareUpgradeSettings);

        WindowsUpgrader.UpdateGuiNeeded += (args) =>
        {
          UpdateGuiNeeded?.Invoke(args);
        };
      }
    }

    /// <summary>
    /// Checks for software upgrades.
    /// </summary>
    /// <param name="is_program_start">If set to <c>true</c> this is called on start of program, otherwise it is called from the menu.</param>
    public void CheckSoftwareUpgrades(bool is_program_start)
    {
      if (System.OperatingSystem.IsWindows())
      {
        WindowsUpgrader.ShowAndInstallUpgrades(is_program_start);
      }
    }

    /// <summary>
    /// Installs the software upgrades.
    /// </summary>
    public void InstallSoftwareUpgrades()
    {
      if (System.OperatingSystem.IsWindows())
      {
        WindowsUpgrader.InstallUpgrades();
      }
    }

    /// <summary>
    /// Gets a value indicating whether this application is running on a Windows system.
    /// </summary>
    public static bool IsWindosOS
    {
      get { return System.OperatingSystem.IsWindows(); }
    }
    
    private SoftwareUpgradeWindows WindowsUpgrader { get; set; }
    #endregion


	  #region - Nachmaischerkennung -
	  /// <summary>
	  /// Method to show allow that the import of exchange data is triggered by the GUI.
	  /// </summary>  
	  public void ImportExchangeData()
	  {
	    // After the protocol save check, the files are imported. More than one data set opens the
	    // selection dialog, whose close handler continues the work. No data set shows an info
	    // dialog. Exactly one becomes the current data set and is passed to the catalog.
	    try
	    {
        if (!ProtocolManager.CheckProtocolSaveState(this, null))
          return;

		    ProfileManager.CurrentProfile.ExchangeData.ImportFiles();

		    int count = ProfileManager.CurrentProfile.ExchangeData.Count;

		    if (count > 1)
		    {
			    var arg								= new UpdateArgs();
			    arg.DialogArgs.ApoDialogType		= GuiControl.ApoDialogType.DataExchangeSelection;
			    UpdateGuiNeeded?.Invoke(arg);

          return;
        }

        if (count == 0)
		    {
			    var arg								= new UpdateArgs();
          arg.DialogArgs.StandardDialogType		= Obrinex.GuiExtensions.Dialog.StandardDialogType.InfoDialog;
			    arg.DialogArgs.Message					= string.Format(Catalog.GetString("There is no exchange data available."));
			    UpdateGuiNeeded?.Invoke(arg);
			    return;
		    }

		    // With exactly one data set, the first key is that set's key.
		    ProfileManager.CurrentProfile.ExchangeData.CurrentDataSetKey = ProfileManager.CurrentProfile.ExchangeData.First().Key;
	    
		    string selected_key = ProfileManager.CurrentProfile.ExchangeData.CurrentDataSetKey;
		    ExchangeDataSet selected_exchange_data = ProfileManager.CurrentProfile.ExchangeData[selected_key];

	      SubstanceManager.SubstancesCatalog.SelectSubstance(selected_exchange_data);
	    }
	    catch (Exception ex)
	    {
        var arg								= new UpdateArgs();
        arg.DialogArgs.StandardDialogType	= StandardDialogType.ErrorDialog;
        arg.DialogArgs.Message				= ProfileManager.CurrentProfile.ExchangeData.GetReadingErrorMessage(ex);

        UpdateGuiNeeded?.Invoke(arg);
	    }
	  }
	  #endregion


	  #region - SubstanceManager -
    /// <summary>
    /// Set once in InitSubstanceManagement; most section handlers in the partial files rely on it.
    /// </summary>
    public SubstanceManager SubstanceManager { get; private set; }
    #endregion
  }
}
