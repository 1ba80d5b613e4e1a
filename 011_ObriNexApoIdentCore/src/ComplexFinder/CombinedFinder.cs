/*
 * Wraps one connected spectrometer and two Finder objects built on it, a standard one and an
 * insert (passive) one, behind one interface for the application. Calls go InitDevice, then
 * InitFinder, then PerformDeviceWarmup; each of them returns false on failure and fills ErrorTitle
 * and ErrorMessage instead of throwing. The Current property picks the active finder from
 * IsInsertActive. Its setter moves the status handler, refreshes DeviceReadyState and writes the
 * averaging into the device config. Device state changes and finder events are relayed through
 * this class's own events, and DeviceReadyState holds the localized status text for the user.
 */
using System;
using Obrinex.AnalysisModule;
using Obrinex.ApoIdentCommon;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.SGS;
using Obrinex.SGS.Benchtop;
using Obrinex.SGS.Benchtop.FinderButtonPolling;
using Obrinex.SGS.SerialInterface;
using Catalog = Obrinex.Unix.Catalog;

namespace Obrinex.ApoIdentCore.ComplexFinder;

public class CombinedFinder : ICombinedFinder
{
    // ---------------------------------------------------------------------
    // constants

    public const string NO_CREATOR = "NO CREATOR";

    /// <summary>
    /// The finder the status handler is attached to. Only the Current setter writes this field, and
    /// the Current getter does not read it.
    /// </summary>
    private Finder? current;

    /// <summary>
    /// Localized title of the last failed step, filled before the false returns of InitDevice,
    /// InitFinder and PerformDeviceWarmup.
    /// </summary>
    public string ErrorTitle { get; private set; } = string.Empty;

    public string ErrorMessage { get; private set; } = string.Empty;

    // -----------------------------------------------------------------------------
    // constructor

    public CombinedFinder(DeviceList device_list, ApoIdentFileSystem file_system)
    {
        DeviceList = device_list;
        FileSystem = file_system;
        // FinderButton has to exist before Reset runs, since Reset calls FinderButton.Reset.
        FinderButton = new FinderButton<FinderButtonState>();

        Reset();
    }

    // -----------------------------------------------------------------------------
    // public member functions

    public bool InitDevice(IdleTaskHandler? task = null)
    {
        // The stored idle handler is later given to both finders and to the warm-up. The
        // null-forgiving assignment lets a null argument through unchanged.
        Task = task!;

        // Clears any earlier device, finders and button state, so a repeated call starts again
        // from Offline.
        Reset();

        try
        {
            Console.WriteLine("Searching devices...");
            Device = SGS.DeviceList.Get().GetFirstDevice();
            if (DeviceExists && !Device.IsConnected)
            {
                Device.Open(true);
            }
        }
        catch (Exception e)
        {
            // On any failure the partly opened device is dropped again, so the Device null check
            // below reports the error while the exception is kept for the caller.
            Reset();
            Exception = e;
        }

        if (Device is null)
        {
            ErrorTitle = Catalog.GetString("No device found");
            ErrorMessage = string.Format(
                Catalog.GetString(
                    "Cannot find device. Please check if it is turned on and a connection with the computer is established. Please check also if another instance of {0} is already running."
                ),
                ApoIdentInfo.NAME
            );
            return false;
        }

        // check probe type
        Spectroscopy.ProbeType probe_type;
        try
        {
            probe_type = Device.GetFinderProbeType();
            // Only Bf and SD probes are accepted. Any other type fails with Exception cleared,
            // since no exception caused that failure.
            switch (probe_type)
            {
                case Spectroscopy.ProbeType.Bf:
                case Spectroscopy.ProbeType.SD:
                    {
                        break;
                    }
                default:
                    {
                        Exception = null;
                        ErrorTitle = Catalog.GetString("Unsupported probe type");
                        ErrorMessage = Catalog.GetString("Device cannot be initialized. This device type is not supported by this application.");
                        return false;
                    }
            }
        }
        catch (Exception e)
        {
            Exception = e;
            ErrorTitle = Catalog.GetString("No probe type found");
            ErrorMessage = string.Format(Catalog.GetString("Device cannot be initialized. Cannot read probe type: {0}"), e.Message);
            return false;
        }

        // read device properties
        Serial = Device.Info.SerialNumber;
        DeviceName = Device.CurrentConfig.Name;
        ScanEngineVersion = Device.ScanEngineVersion!.ToString()!;

        try
        {
            // Hardware that does not implement the dimmer read leaves DimmerValue at its previous
            // value, which is 0 on a fresh instance. Any other failure aborts initialization.
            DimmerValue = Device.ReadDimmerParameter();
        }
        catch (NotImplementedException)
        {
            // do not abort, old rev of hardware
        }
        catch (NotSupportedException)
        {
            // do not abort, old rev of hardware
        }
        catch (Exception e)
        {
            Exception = e;
            ErrorTitle = Catalog.GetString("No dimmer parameter found");
            ErrorMessage = string.Format(Catalog.GetString("Device cannot be initialized. Cannot read dimmer parameter: {0}"), e.Message);
            return false;
        }

        try
        {
            // The OEM serial number is read only for SD probes. For Bf probes, OemSerialNumber
            // keeps its previous value.
            if (probe_type == Spectroscopy.ProbeType.SD)
            {
                OemSerialNumber = Device.ReadOemSerialNumber();
            }
        }
        catch (NotImplementedException)
        {
            // do not abort, old rev of hardware
        }
        catch (NotSupportedException)
        {
            // do not abort, old rev of hardware
        }
        catch (Exception e)
        {
            Exception = e;
            ErrorTitle = Catalog.GetString("No OEM serial number found");
            ErrorMessage = string.Format(Catalog.GetString("Device cannot be initialized. Cannot read serial number: {0}"), e.Message);
            return false;
        }

        // add event after reading props to avoid false alarm
        AddDeviceEvents();
        System.Threading.Thread.Sleep(500);

        return true;
    }

    /// <summary>
    /// Must follow a successful InitDevice, because both finders are built on Device. The standard
    /// finder is made first, because InitInsertFinder only proceeds when FinderExists, which at
    /// that point resolves to it. Any exception from these steps becomes a false return with a
    /// generic connection message.
    /// </summary>
    public bool InitFinder()
    {
        try
        {
            InitStandardFinder();
            InitInsertFinder();
            // Raised once both finders are configured, so IsFinderSD and ProductName are already
            // valid for subscribers.
            DeviceTypeDetected?.Invoke(this, EventArgs.Empty);
            AddFinderEvents();

            // store warm up class
            Warmup = new DeviceWarmup(StandardFinder, Task);
            // Warm-up events can only be relayed once Warmup exists. Warmup is always built on the
            // standard finder, whatever IsInsertActive says.
            AddWarmUpEvents();
            InitFinderButton();

            return true;
        }
        catch (Exception e)
        {
            Exception = e;
            ErrorTitle = Catalog.GetString("Initialization of Finder failed");
            ErrorMessage = Catalog.GetString(
                "Cannot find device. Please check if the spectrometer is turned on and the connection with the computer is established."
            );
            return false;
        }
    }

    /// <summary>
    /// Builds and configures the standard finder and makes it Current, which already writes the
    /// averaging into the device config through the setter. It then leaves the device idle, with
    /// the status LED off or the finder status reset, and the light source off. DeviceReadyState
    /// moves to Initializing, and Idle later sets Ready only if the device reports idle.
    /// </summary>
    private void InitStandardFinder()
    {
        // make standard finder, this will automatically detect the device type
        StandardFinder = new Finder(Device!, ReferenceWheelVersion.None, ExternalWhiteReferenceType.Ptfe, NO_CREATOR)
        {
            WhiteReferenceConversionMode = WhiteReferenceConversionMode.Off,
        };

        // An SD probe gets the derivative transformation and marks the whole instance as SD, which
        // ProductName uses for its fallback name.
        if (StandardFinder.ProbeType == Spectroscopy.ProbeType.SD)
        {
            StandardFinder.TransformationType = SGS.Benchtop.Transformations.TransformationTypes.FirstDerivativeFirstOrderPolynomialCorrection;
            IsFinderSD = true;
        }

        StandardFinder.PlausibilityChecks = ApoIdentEnvs.NoFinderPlausibilityCheckOff;
        StandardFinder.CorrectionMask = Spectroscopy.CorrectionMask.TemperatureCorrection
            | Spectroscopy.CorrectionMask.IntegrationTimeCorrection
            | Spectroscopy.CorrectionMask.DimmerCorrection;

        // Set timeout to 1 h
        StandardFinder.ReferencingTimeoutMilliseconds = 1 * 60 * 60 * 1000;

        StandardFinder.IdleTaskHandler = Task;
        StandardFinder.SetLightSourceDamageThreshold(); // overwrite defaults
        // References start cleared. Auto-save stays off until UpdateReferencingDir sets a
        // directory.
        StandardFinder.ResetReferences();
        StandardFinder.AutoReferencing = true;
        StandardFinder.AutoSaveReferences = false;
        StandardFinder.InternalReferenceAveraging = GetInternalAveraging(false);
        StandardFinder.ExternalReferenceAveraging = GetExternalAveraging(false);

        // Set as default finder
        Current = StandardFinder;

        // Reopens the connection if it is closed, before the idle and status commands below.
        if (!Device!.IsConnected)
        {
            Device.Open(true);
        }

        // Set Idle mode
        DeviceReadyState = Catalog.GetString("Initializing");

        Device.WaitForIdle(10000);
        // Devices with a status LED get it switched off; others get their finder status reset to
        // Unknown instead.
        if (StandardFinder.HardwareFeatures.HasFlag(HardwareFeatures.FinderStatusLed))
        {
            Device.SwitchFinderStatusLED(false);
        }
        else
        {
            Device.SetFinderStatus(FinderStatusType.Unknown);
        }

        Device.SetFinderLightSource(false, Task);

        Idle();
    }

    /// <summary>
    /// Builds a second finder on the same device with the passive probe variant that matches the
    /// standard one. SD becomes PassiveSD with the same transformation, and any other type becomes
    /// PassiveBf. Unlike the standard finder, it is not made Current and sends no device commands.
    /// </summary>
    private void InitInsertFinder()
    {
        // FinderExists goes through Current, which follows IsInsertActive. The insert finder is
        // built only while IsInsertActive is false, when Current resolves to the new
        // StandardFinder.
        if (!FinderExists)
        {
            return;
        }

        // make passive scan finder with connection to device
        InsertFinder = new Finder(Device!, ReferenceWheelVersion.None, ExternalWhiteReferenceType.Ptfe, NO_CREATOR)
        {
            WhiteReferenceConversionMode = WhiteReferenceConversionMode.Off,
        };

        if (InsertFinder.ProbeType == Spectroscopy.ProbeType.SD)
        {
            InsertFinder.ProbeType = Spectroscopy.ProbeType.PassiveSD;
            InsertFinder.TransformationType = SGS.Benchtop.Transformations.TransformationTypes.FirstDerivativeFirstOrderPolynomialCorrection;
        }
        else
        {
            InsertFinder.ProbeType = Spectroscopy.ProbeType.PassiveBf;
        }

        InsertFinder.PlausibilityChecks = ApoIdentEnvs.NoFinderPlausibilityCheckOff;
        InsertFinder.CorrectionMask = Spectroscopy.CorrectionMask.TemperatureCorrection
            | Spectroscopy.CorrectionMask.IntegrationTimeCorrection
            | Spectroscopy.CorrectionMask.DimmerCorrection;

        // Set timeout to 1 h
        InsertFinder.ReferencingTimeoutMilliseconds = 1 * 60 * 60 * 1000;

        InsertFinder.IdleTaskHandler = Task;
        InsertFinder.SetLightSourceDamageThreshold(); // overwrite defaults
        InsertFinder.ResetReferences();
        InsertFinder.AutoReferencing = true;
        InsertFinder.AutoSaveReferences = false;
        InsertFinder.InternalReferenceAveraging = GetInternalAveraging(true);
        InsertFinder.ExternalReferenceAveraging = GetExternalAveraging(true);
    }

    /// <summary>
    /// Any exception leads to Error. With Device null, though, the DeviceReadyState setter turns
    /// that Error into Offline.
    /// </summary>
    public void Idle()
    {
        try
        {
            // Init measurement
            Device!.WaitForIdle(5000);
            Device!.SetFinderPosition(1, null, false);

            // Go to idle state
            Device.WaitForIdle(5000);

            // If the device is still busy after the second wait, the state keeps its earlier
            // value, such as Initializing from InitStandardFinder.
            if (Device!.IsIdle)
            {
                DeviceReadyState = Catalog.GetString("Ready");
            }
        }
        catch (Exception)
        {
            DeviceReadyState = Catalog.GetString("Error");
        }
    }

    /// <summary>
    /// Chooses the scan averaging that the Current setter writes to the device. With no device it
    /// returns AVERAGE_STANDARD, and for identification analysis always AVERAGE_INSERT. Otherwise
    /// it returns standard, or insert when the insert is active on a device that is not ES20
    /// (product id 41). An enabled environment override replaces that choice and falls back to
    /// standard if it cannot be read. Example: insert active on product id 39 with no override
    /// gives AVERAGE_INSERT, while on id 41 it stays AVERAGE_STANDARD.
    /// </summary>
    public ushort GetAverage()
    {
        if (!DeviceExists)
        {
            return ApoConfigHelper.AVERAGE_STANDARD;
        }

        if (analysis_type == AnalysisType.Identification)
        {
            return ApoConfigHelper.AVERAGE_INSERT;
        }

        // init average
        ushort average = ApoConfigHelper.AVERAGE_STANDARD;

        // it is assuemd that the insert is always used to configure the average
        // in ApoLab in ApoDirect refernencing the standard finder is active
        if (!IsES20 && IsInsertActive)
        {
            average = ApoConfigHelper.AVERAGE_INSERT;
        }

        // check envs
        if (ApoIdentEnvs.AvergeOn)
        {
            try
            {
                average = ApoIdentEnvs.Average;
            }
            catch (Exception)
            {
                // envs var probably not set
                average = ApoConfigHelper.AVERAGE_STANDARD;
            }
            // The cap applies to the override and to its fallback alike, so on this path the
            // result is at most AVERAGE_INSERT.
            average = average > ApoConfigHelper.AVERAGE_INSERT ? ApoConfigHelper.AVERAGE_INSERT : average;
        }

        return average;
    }

    /// <summary>
    /// Internal reference averaging is AVERAGE_STANDARD unless the environment override is on. An
    /// override is capped at AVERAGE_STANDARD, so it can only keep or lower the value, and a failed
    /// read falls back to AVERAGE_STANDARD.
    /// </summary>
    private ushort GetInternalAveraging(bool insert)
    {
        // init average
        ushort average = ApoConfigHelper.AVERAGE_STANDARD;

        // check envs
        if (ApoIdentEnvs.AvergeOn)
        {
            try
            {
                average = ApoIdentEnvs.Average;
            }
            catch (Exception)
            {
                // envs var probably not set
                average = ApoConfigHelper.AVERAGE_STANDARD;
            }
            average = average > ApoConfigHelper.AVERAGE_STANDARD ? ApoConfigHelper.AVERAGE_STANDARD : average;
        }

        return average;
    }

    /// <summary>
    /// External reference averaging is AVERAGE_INSERT for both finders.
    /// </summary>
    private ushort GetExternalAveraging(bool insert)
    {
        return ApoConfigHelper.AVERAGE_INSERT;
    }

    /// <summary>
    /// Needs a successful InitFinder, because Warmup is created there. Success is read from
    /// WarmupSuccess once Start returns. On failure, Warmup.Exception supplies both the stored
    /// exception and the message text.
    /// </summary>
    public bool PerformDeviceWarmup()
    {
        Warmup.Start();
        if (Warmup.WarmupSuccess)
        {
            return true;
        }

        ErrorTitle = Catalog.GetString("Warming up device failed");
        Exception = Warmup.Exception;
        ErrorMessage = string.Format(Catalog.GetString("The warm-up procedure failed: {0}"), Warmup.Exception!.Message);

        return false;
    }

    /// <summary>
    /// Call this after changing IsInsertActive. Assigning Current runs the setter, which moves the
    /// status handler to the chosen finder, refreshes DeviceReadyState and rewrites the device
    /// averaging. Assigning the finder that is already attached does nothing.
    /// </summary>
    public void SwitchFinder()
    {
        if (IsInsertActive)
        {
            Current = InsertFinder;
        }
        else
        {
            Current = StandardFinder;
        }
    }

    /// <summary>
    /// With Device cleared first, any DeviceReadyState write during this reset yields Offline. The
    /// last line reports Offline even when the Current setter returned early because no finder was
    /// attached.
    /// </summary>
    public void Reset()
    {
        FinderButton.Reset();
        Device = null;
        Current = null;
        InsertFinder = null;
        StandardFinder = null;
        DeviceReadyState = Catalog.GetString("Offline");
    }

    /// <summary>
    /// Attached by the Current setter to the active finder only, so status changes of the other
    /// finder are not seen. The status is turned into text by the finder that Current resolves to.
    /// </summary>
    private void OnFinderStatusChanged(IDevice dev, FinderStatus status)
    {
        if (FinderExists)
        {
            DeviceReadyState = Current!.GetStatusString(status);
            return;
        }
        DeviceReadyState = Catalog.GetString("Offline");
    }

    private void InitFinderButton()
    {
        if (FinderExists)
        {
            FinderButton.Init(Device!);
        }
    }

    // -----------------------------------------------------------------------------
    // public properties

    public bool IsDeviceReady
    {
        // Reads the device state under a lock on the device object. Disconnected, NotConnected and
        // Error count as not ready, every other state counts as ready, and a missing device is
        // never ready.
        get
        {
            if (!DeviceExists)
            {
                return false;
            }

            State state = State.Error;
            lock (Device!)
            {
                state = Device.GetState();
            }

            switch (state)
            {
                case State.Disconnected:
                case State.NotConnected:
                case State.Error:
                    {
                        return false;
                    }
                default:
                    {
                        return true;
                    }
            }
        }
    }

    public string ProductName
    {
        get
        {
            if (!DeviceExists)
            {
                return string.Empty;
            }

            // Product ids 39 and 41 map to fixed names. Any other id falls back to a name chosen
            // by IsFinderSD, which InitStandardFinder sets.
            return Device!.Info.ProductId switch
            {
                39 => "Apo-Ident 2",
                41 => "Apo-Ident 2.1",
                _ => IsFinderSD ? "FinderSD" : "Apo-Ident",
            };
        }
    }

    public string ConnectionType
    {
        get
        {
            if (!DeviceExists)
            {
                return string.Empty;
            }

            if (Device!.Info.IsRemote)
            {
                return Catalog.GetString("(W)LAN");
            }

            return Catalog.GetString("USB");
        }
    }

    public string RemoteDeviceServerAddress
    {
        get
        {
            if (!DeviceExists)
            {
                return string.Empty;
            }

            if (!Device!.Info.IsRemote)
            {
                return string.Empty;
            }

            // Server and port joined by a colon for a remote device; USB devices and a missing
            // device give empty text.
            return string.Format("{0}:{1}", Device.Info.RemoteSerialInterfaceClient!.Server, Device.Info.RemoteSerialInterfaceClient.Port);
        }
    }

    private string device_ready_state = string.Empty;
    /// <summary>
    /// hand-made localized state of device
    /// </summary>
    public string DeviceReadyState
    {
        get { return device_ready_state; }
        // Without a device, every value is replaced by Offline. The change is logged and raised
        // through DeviceReadyStateChanged with the new string as the sender, so handlers read it
        // from sender. The event fires even when the value is unchanged.
        set
        {
            if (Device is null)
            {
                value = Catalog.GetString("Offline");
            }
            Console.WriteLine("Changing device mode to \"{0}\"", value);
            device_ready_state = value;
            DeviceReadyStateChanged?.Invoke(value, EventArgs.Empty);
        }
    }

    public bool DeviceExists => Device is not null;

    public bool FinderExists => Current is not null;

    /// <summary>
    /// The getter picks InsertFinder or StandardFinder from IsInsertActive, so its result can
    /// change without the setter running. The current field only tracks which finder holds the
    /// status handler. A non-null assignment needs Device set, because the setter waits for idle,
    /// writes GetAverage into the device config and raises AverageSet.
    /// </summary>
    public Finder? Current
    {
        get
        {
            if (IsInsertActive)
            {
                return InsertFinder;
            }
            return StandardFinder;
        }
        private set
        {
            // Reassigning the attached finder is a no-op: no handler change, state update or
            // config write.
            if (value == current)
            {
                return;
            }
            // clear / remove event handler if Finder is changed
            if (current is not null)
            {
                current.FinderStatusChanged -= OnFinderStatusChanged;
            }

            // switch Finder
            current = value;

            // store event handler if fiancer is changed
            if (current is not null)
            {
                current.FinderStatusChanged += OnFinderStatusChanged;
            }

            // Force event if device does not return an event
            if (current is not null && IsDeviceReady)
            {
                DeviceReadyState = Catalog.GetString("Ready");
            }
            else
            {
                DeviceReadyState = Catalog.GetString("Offline");
            }

            // configure averaging
            if (current is not null)
            {
                Device!.WaitForIdle(5000);
                Device.CurrentConfig.Average = GetAverage();
                Device.WriteConfig();
                AverageSet?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    // gui state does not neccessarily match the true Finder
    public bool IsES20
    {
        // True for product id 41, and also true if reading the id throws. Without a device,
        // ProductId is 0, so this is false.
        get
        {
            try
            {
                return ProductId == 41;
            }
            catch (Exception)
            {
                return true;
            }
        }
    }

    // gui state does not necessarily match the true Finder
    public bool IsApoIdent_2_1
    {
        get
        {
            try
            {
                // Same id test as IsES20, but an exception here gives false.
                return ProductId == 41;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public uint ProductId
    {
        get
        {
            if (Device is null)
            {
                return 0;
            }
            return Device.Info.ProductId;
        }
    }

    public string Creator
    {
        // Ignored without a device. Otherwise it is applied to both finders, so switching finders
        // keeps the same creator.
        set
        {
            if (!DeviceExists)
            {
                return;
            }

            // paranoia check if Finder got misconfigured
            if (FinderExists)
            {
                StandardFinder!.Creator = value;
                InsertFinder!.Creator = value;
            }
        }
    }

    // this must be write protected in this class, as it is
    // configured by the used software application
    public AnalysisType AnalysisType
    {
        get { return analysis_type; }
        set { analysis_type = value; }
    }
    /// <summary>
    /// Starts as Invalid. Only Identification changes what GetAverage returns.
    /// </summary>
    private AnalysisType analysis_type = AnalysisType.Invalid;

    private ApoIdentFileSystem FileSystem { get; set; }

    public DeviceList DeviceList { get; private set; }

    public IDevice? Device { get; private set; }

    private Finder? StandardFinder { get; set; }

    private Finder? InsertFinder { get; set; }

    public event EventHandler? DeviceRemoved;

    public event EventHandler? DeviceReadyStateChanged;

    public event EventHandler? AverageSet;

    public event EventHandler? DeviceTypeDetected;

    public event Finder.WaitForExternalEmptyReferenceHandler? WaitForExternalEmptyReference;

    public event Finder.WaitForExternalWhiteReferenceHandler? WaitForExternalWhiteReference;

    public event Finder.ExternalCalibrationFinishedHandler? ExternalCalibrationFinished;

    public event Finder.InternalCalibrationStarteddHandler? InternalCalibrationStarted;

    public event Finder.InternalCalibrationFinishedHandler? InternalCalibrationFinished;

    public DeviceWarmup? Warmup { get; private set; }

    public event EventHandler? WarmupStateChanged;

    public event EventHandler? WarmupQuitRequested;

    public bool IsInsertActive { get; set; } = false;

    /// <summary>
    /// Idle handler taken from InitDevice and passed to both finders and to the warm-up.
    /// </summary>
    private IdleTaskHandler Task { get; set; }

    /// <summary>
    /// Attaches two handlers to the device. One maps state changes to DeviceReadyState, and the
    /// other raises DeviceRemoved when IsDeviceReady turns false. Each successful InitDevice
    /// attaches them to the device it found.
    /// </summary>
    private void AddDeviceEvents()
    {
        Device!.StateChanged += OnDeviceStateChangedOutPut;
        Device!.StateChanged += OnDeviceStateChangedRemove;
    }

    /// <summary>
    /// Relays the reference and calibration events of both finders through this class's own events,
    /// so subscribers receive them whichever finder is active. If InitInsertFinder skipped the
    /// insert finder, only the standard one is relayed.
    /// </summary>
    private void AddFinderEvents()
    {
        if (Device is null)
        {
            return;
        }

        if (StandardFinder is not null)
        {
            StandardFinder.WaitForExternalEmptyReference += delegate { WaitForExternalEmptyReference?.Invoke(); };
            StandardFinder.WaitForExternalWhiteReference += delegate { WaitForExternalWhiteReference?.Invoke(); };
            StandardFinder.ExternalCalibrationFinished += delegate (bool success) { ExternalCalibrationFinished!.Invoke(success); };
            StandardFinder.InternalCalibrationStarted += delegate { InternalCalibrationStarted?.Invoke(); };
            StandardFinder.InternalCalibrationFinished += delegate { InternalCalibrationFinished?.Invoke(); };
        }

        if (InsertFinder is not null)
        {
            InsertFinder.WaitForExternalEmptyReference += delegate { WaitForExternalEmptyReference?.Invoke(); };
            InsertFinder.WaitForExternalWhiteReference += delegate { WaitForExternalWhiteReference?.Invoke(); };
            InsertFinder.ExternalCalibrationFinished += delegate (bool success) { ExternalCalibrationFinished!.Invoke(success); };
            InsertFinder.InternalCalibrationStarted += delegate { InternalCalibrationStarted?.Invoke(); };
            InsertFinder.InternalCalibrationFinished += delegate { InternalCalibrationFinished?.Invoke(); };
        }
    }

    public bool QuitRequested { get; set; } = false;

    public string Serial { get; private set; }

    public string DeviceName { get; private set; }

    public string ScanEngineVersion { get; private set; }

    public byte DimmerValue { get; private set; } = 0;

    public bool IsFinderSD { get; private set; } = false;

    public string OemSerialNumber { get; private set; }

    /// <summary>
    /// Last failure cause. Reset does not clear it; only the unsupported-probe path in InitDevice
    /// sets it to null.
    /// </summary>
    public Exception? Exception { get; private set; }

    public FinderButton<FinderButtonState> FinderButton { get; private set; }

    /// <summary>
    /// Relays warm-up state changes and quit requests, keeping the original sender and arguments.
    /// </summary>
    private void AddWarmUpEvents()
    {
        if (Warmup is null)
        {
            return;
        }

        Warmup.WarmupStateChanged += (sender, e) => { WarmupStateChanged?.Invoke(sender, e); };
        Warmup.QuitRequested += (sender, e) => { WarmupQuitRequested?.Invoke(sender, e); };
    }

    private void OnDeviceStateChangedRemove(IDevice dev)
    {
        // Runs on every device state change. A state that IsDeviceReady rejects, or a device
        // already cleared by Reset, raises DeviceRemoved.
        if (!IsDeviceReady)
        {
            DeviceRemoved?.Invoke(this, EventArgs.Empty);
        }
    }

    private void OnDeviceStateChangedOutPut(IDevice dev)
    {
        // Only Disconnected, the two initializing states and the two error states change
        // DeviceReadyState. Other states leave it as it is; Ready is set only by Idle and the
        // Current setter.
        State state = dev.GetState();
        Console.WriteLine(state);
        switch (state)
        {
            case State.Disconnected:
                {
                    DeviceReadyState = Catalog.GetString("Offline");
                    break;
                }
            case State.Initializing:
            case State.WaitForHostProgramUpdateFinished:
                {
                    DeviceReadyState = Catalog.GetString("Initializing");
                    break;
                }
            case State.Error:
            case State.NotConnected:
                {
                    DeviceReadyState = Catalog.GetString("Error");
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Turns reference auto-save on, into the profile's referencing directory, creating that
    /// directory if needed. It turns auto-save off when the profile is null, has no archive, or any
    /// step throws. Without a finder, nothing changes.
    /// </summary>
    public void UpdateReferencingDir(ProfileSettings profile)
    {
        try
        {
            if (!FinderExists)
            {
                return;
            }

            if (profile is null || profile.ArchiveMissing)
            {
                ResetFinderAutoSaveDirectory();
                return;
            }

            CreateReferencingDir(profile);
            SetFinderAutoSaveDirectory(profile.ArchiveReferencingDirPath);
        }
        catch (Exception e)
        {
            Console.WriteLine("Cannot update finder referencing dir: {0}", e);
            ResetFinderAutoSaveDirectory();
        }
    }

    private void ResetFinderAutoSaveDirectory()
    {
        if (StandardFinder is not null)
        {
            StandardFinder.AutoSaveReferences = false;
        }
        if (InsertFinder is not null)
        {
            InsertFinder.AutoSaveReferences = false;
        }
    }

    private void CreateReferencingDir(ProfileSettings profile)
    {
        // Only a newly created directory gets the Hidden attribute; an existing one keeps its
        // attributes.
        if (System.IO.Directory.Exists(profile.ArchiveReferencingDirPath))
        {
            return;
        }

        var di = System.IO.Directory.CreateDirectory(profile.ArchiveReferencingDirPath);
        di.Attributes |= System.IO.FileAttributes.Hidden;
    }

    private void SetFinderAutoSaveDirectory(string referencing_directory)
    {
        if (StandardFinder is not null)
        {
            StandardFinder.AutoSaveDirPath = referencing_directory;
            StandardFinder.AutoSaveReferences = true;
        }
        if (InsertFinder is not null)
        {
            InsertFinder.AutoSaveDirPath = referencing_directory;
            InsertFinder.AutoSaveReferences = true;
        }
    }

    /// <summary>
    /// Clears the references and the recalibration timestamp on both finders. Returns false without
    /// a finder, or if any call throws, in which case the finders may be only partly reset.
    /// </summary>
    public bool ResetAllReferences()
    {
        try
        {
            if (!FinderExists)
            {
                return false;
            }

            StandardFinder!.ResetReferences();
            StandardFinder!.ResetRecalibrationTimestamp();
            InsertFinder!.ResetReferences();
            InsertFinder!.ResetRecalibrationTimestamp();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Resets only the active finder's timestamp, unlike ResetAllReferences, which resets both
    /// finders.
    /// </summary>
    public void ResetRecalibrationTimestamp()
    {
        if (!FinderExists)
        {
            return;
        }

        Current!.ResetRecalibrationTimestamp();
    }

    public bool IsAnyFinderExternalReferenced
    {
        get
        {
            // False only when both finders still have referencing pending, when no finder exists,
            // or on an exception. Example: insert finder pending while the standard finder is
            // referenced gives true.
            try
            {
                if (!FinderExists)
                {
                    return false;
                }

                if (InsertFinder!.ReferencingIsPending && StandardFinder!.ReferencingIsPending)
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public bool IsStandardFinderRecalibrationPending
    {
        get
        {
            try
            {
                // Reads whichever finder Current resolves to, which is the insert finder while
                // IsInsertActive is true.
                return Current!.RecalibrationIsPending;
            }
            catch (Exception)
            {
                // ensure recalibration in error situation
                return true;
            }
        }
    }

    public DateTime RecalibrationTimeStamp
    {
        get
        {
            try
            {
                return Current!.RecalibrationTimestamp;
            }
            catch (Exception)
            {
                // A timestamp a year back plus any uint timeout, which is at most about 49.7 days,
                // is already past, so a countdown built on it ends at once.
                return DateTime.Now.AddYears(-1);
            }
        }
    }

    public uint RecalibrationTimmeoutMilliSeconds
    {
        get
        {
            try
            {
                return Current!.RecalibrationTimeoutMilliseconds;
            }
            catch (Exception)
            {
                // Zero on failure, so an end time computed as timestamp plus timeout equals the
                // timestamp itself.
                return 0;
            }
        }
    }
}

/// <summary>
/// Button state flags, each a FinderButtonStateProperty starting at false; CombinedFinder's
/// FinderButton is typed on this class.
/// </summary>
public class FinderButtonState : FinderButtonStateTemplate
{
    public FinderButtonStateProperty IsMainWindowNotBusy { get; private set; } = new (false);

    public FinderButtonStateProperty IsSubstanceSelected { get; private set; } = new (false);

    public FinderButtonStateProperty IsSubstanceNirMeasurable { get; private set; } = new (false);

    public FinderButtonStateProperty IsDataExchangeNotFinished { get; private set; } = new (false);
}
