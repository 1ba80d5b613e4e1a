// Stand-in for the Finder spectrometer driver library (Obrinex.SGS.Benchtop.Finder): a Finder
// head on a device, with external referencing (empty, then white reference), the transflectance
// recalibration cycle, sample acquisition and processing. It works on the simulated device that
// DeviceList finds.
using System;
using System.IO;
using System.Linq;
using Obrinex.SGS.Benchtop.Transformations;
using Obrinex.SGS.SerialInterface;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.IO;
using Catalog = Obrinex.Unix.Catalog;

namespace Obrinex.SGS.Benchtop
{
  public class Finder
  {
    public delegate void WaitForExternalEmptyReferenceHandler();
    public delegate void WaitForExternalWhiteReferenceHandler();
    public delegate void ExternalCalibrationFinishedHandler(bool success);
    public delegate void InternalCalibrationStarteddHandler();
    public delegate void InternalCalibrationFinishedHandler();
    public delegate void FinderStatusChangedHandler(IDevice device, FinderStatus status);

    /// <summary>
    /// Raised when the empty reference is to be placed; the acquisition goes on when the handler
    /// returns. The same holds for the white reference.
    /// </summary>
    public event WaitForExternalEmptyReferenceHandler WaitForExternalEmptyReference;
    public event WaitForExternalWhiteReferenceHandler WaitForExternalWhiteReference;
    public event ExternalCalibrationFinishedHandler ExternalCalibrationFinished;
    public event InternalCalibrationStarteddHandler InternalCalibrationStarted;
    public event InternalCalibrationFinishedHandler InternalCalibrationFinished;
    public event FinderStatusChangedHandler FinderStatusChanged;

    private DateTime? references_timestamp;

    public Finder(IDevice device, ReferenceWheelVersion reference_wheel, ExternalWhiteReferenceType white_reference, string creator)
    {
      Device = device;
      Creator = creator;
      ProbeType = device.GetFinderProbeType();
      HardwareFeatures = device.HardwareFeatures;
      ResetRecalibrationTimestamp();
    }

    public IDevice Device { get; }
    public string Creator { get; set; }
    public ProbeType ProbeType { get; set; }
    public HardwareFeatures HardwareFeatures { get; }
    public WhiteReferenceConversionMode WhiteReferenceConversionMode { get; set; }
    public TransformationTypes TransformationType { get; set; } = TransformationTypes.None;
    /// <summary>
    /// Process refuses spectra with values that are not finite numbers.
    /// </summary>
    public bool PlausibilityChecks { get; set; } = true;
    public CorrectionMask CorrectionMask { get; set; }
    public IdleTaskHandler IdleTaskHandler { get; set; }

    /// <summary>
    /// Acquire takes the external references itself when they are due.
    /// </summary>
    public bool AutoReferencing { get; set; }
    /// <summary>
    /// Spectra given to SaveReferenceSpectrum are written to AutoSaveDirPath.
    /// </summary>
    public bool AutoSaveReferences { get; set; }
    public string AutoSaveDirPath { get; set; }
    public ushort InternalReferenceAveraging { get; set; }
    public ushort ExternalReferenceAveraging { get; set; }

    /// <summary>
    /// How long external references stay valid.
    /// </summary>
    public uint ReferencingTimeoutMilliseconds { get; set; } = 60 * 60 * 1000;
    /// <summary>
    /// How long a transflectance reference stays valid.
    /// </summary>
    public uint RecalibrationTimeoutMilliseconds { get; set; } = 35 * 60 * 1000;
    public DateTime RecalibrationTimestamp { get; private set; }

    public bool ReferencingIsPending =>
      references_timestamp == null || DateTime.Now > references_timestamp.Value.AddMilliseconds(ReferencingTimeoutMilliseconds);

    public bool RecalibrationIsPending =>
      RecalibrationTimestamp == DateTime.MinValue || DateTime.Now > RecalibrationTimestamp.AddMilliseconds(RecalibrationTimeoutMilliseconds);

    public Spectrum CurrentSampleSpectrum { get; private set; }

    /// <summary>
    /// The simulated light source has no intensity limit to set.
    /// </summary>
    public void SetLightSourceDamageThreshold()
    {
    }

    public void ResetReferences()
    {
      references_timestamp = null;
    }

    public void ResetRecalibrationTimestamp()
    {
      RecalibrationTimestamp = DateTime.MinValue;
    }

    /// <summary>
    /// A dark and a light acquisition on the internal light path; raises the internal calibration
    /// events when notify is set.
    /// </summary>
    public void RecalibrateInternal(bool notify)
    {
      if (notify)
        InternalCalibrationStarted?.Invoke();
      SetStatus(FinderStatus.Recalibrating);
      Device.Single(false, IdleTaskHandler);
      Device.Single(true, IdleTaskHandler);
      SetStatus(FinderStatus.Idle);
      if (notify)
        InternalCalibrationFinished?.Invoke();
    }

    /// <summary>
    /// Acquires the sample into CurrentSampleSpectrum, taking the external references first when
    /// they are due.
    /// </summary>
    public void Acquire(bool fluid)
    {
      if (ReferencingIsPending)
      {
        if (!AutoReferencing)
          throw new SgsException(Catalog.GetString("The Finder has no valid references."));
        AcquireExternalReferences();
      }

      SetStatus(FinderStatus.Measuring);
      try
      {
        var spectrum = Simulated.Measure(IdleTaskHandler);
        spectrum.Creator = Creator;
        spectrum.ProbeType = ProbeType;
        spectrum.SpectrumType = fluid ? SpectrumType.Fluid : SpectrumType.Normal;
        CurrentSampleSpectrum = spectrum;
      }
      finally
      {
        SetStatus(FinderStatus.Idle);
      }
    }

    /// <summary>
    /// Takes the transflectance reference of a fluid measurement (after the external references
    /// when they are due) and starts the recalibration period.
    /// </summary>
    public void AcquireExternalTransflectanceReference()
    {
      if (ReferencingIsPending)
        AcquireExternalReferences();

      SetStatus(FinderStatus.Recalibrating);
      Device.Single(true, IdleTaskHandler);
      RecalibrationTimestamp = DateTime.Now;
      SetStatus(FinderStatus.Idle);
    }

    /// <summary>
    /// The processed sample spectrum. The plausibility check is skipped when force is set.
    /// </summary>
    public Spectrum Process(bool fluid, bool force)
    {
      var sample = CurrentSampleSpectrum ?? throw new SgsException(Catalog.GetString("No sample spectrum has been acquired."));

      if (TransformationType != TransformationTypes.None)
        throw new NotSupportedException(string.Format("The simulated Finder does not apply {0}.", TransformationType));

      if (PlausibilityChecks && !force && sample.Absorbance.Y.Any(y => !double.IsFinite(y)))
        throw new InvalidSpectrumException(Catalog.GetString("The measured spectrum is not plausible."));

      return new Spectrum(new DataSet(sample.Absorbance))
      {
        Timestamp = sample.Timestamp,
        Creator = sample.Creator,
        ProbeType = sample.ProbeType,
        SpectrumType = fluid ? SpectrumType.Fluid : SpectrumType.Normal
      };
    }

    /// <summary>
    /// Writes the spectrum as CSV to AutoSaveDirPath when AutoSaveReferences is set; the file
    /// name holds its time, its type and, for a failed measurement, "error".
    /// </summary>
    public void SaveReferenceSpectrum(Spectrum spectrum, SpectrumType spectrum_type, bool is_error = false)
    {
      if (!AutoSaveReferences || spectrum == null)
        return;

      Directory.CreateDirectory(AutoSaveDirPath);
      spectrum.SpectrumType = spectrum_type;
      var name = string.Format("{0:yyyyMMdd-HHmmss-fff}_{1}{2}.csv", spectrum.Timestamp, spectrum_type, is_error ? "_error" : string.Empty);
      CSV.Write(spectrum, Path.Combine(AutoSaveDirPath, name));
    }

    public string GetStatusString(FinderStatus status)
    {
      switch (status)
      {
        case FinderStatus.Idle:
          return Catalog.GetString("Ready");
        case FinderStatus.Referencing:
          return Catalog.GetString("Referencing");
        case FinderStatus.Recalibrating:
          return Catalog.GetString("Recalibrating");
        case FinderStatus.Measuring:
          return Catalog.GetString("Measuring");
        default:
          return Catalog.GetString("Error");
      }
    }

    private SimulatedDevice Simulated => (SimulatedDevice)Device;

    private void AcquireExternalReferences()
    {
      SetStatus(FinderStatus.Referencing);
      try
      {
        WaitForExternalEmptyReference?.Invoke();
        Device.Single(false, IdleTaskHandler);
        WaitForExternalWhiteReference?.Invoke();
        Device.Single(true, IdleTaskHandler);
        references_timestamp = DateTime.Now;
      }
      catch (Exception)
      {
        SetStatus(FinderStatus.Error);
        ExternalCalibrationFinished?.Invoke(false);
        throw;
      }
      SetStatus(FinderStatus.Idle);
      ExternalCalibrationFinished?.Invoke(true);
    }

    private void SetStatus(FinderStatus status)
    {
      FinderStatusChanged?.Invoke(Device, status);
    }
  }
}
