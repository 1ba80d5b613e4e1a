/*
 * Coordinates a measurement section around one combined finder: it creates the finder from a
 * device list and file system, forwards device, recalibration-timer and button events to its own
 * listeners, and keeps the selected substance catalog. The catalog set by
 * UpdateAfterSubstanceSelection drives GetMeasuringState, which decides what a button press
 * measures: a reference, a fluid, a transflectance, an insert, a solid or another sample kind.
 * AcquireSpectrum and AcquireTransflectance run the finder's acquisition and store the processed
 * result, which IsComplete and GetTestId later read. Reset and DiscardMeasurement clear the
 * catalog, spectrum and referencing state, and the recalibration timer is started and stopped
 * together with the HasFirstTransflectance flag.
 */
using Obrinex.AnalysisModule;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.ApoIdentCore.ComplexFinder;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.SectionManager.Substance;
using Obrinex.SGS;
using Obrinex.SGS.Benchtop;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.Method;
using Obrinex.Unix;
using System;

namespace Obrinex.ApoIdentCore.SectionManager.Measurement
{
  public class MeasurementManager : ISectionManager, IMeasurementManager
  {
    public event EventHandler FinderChanged;
    public event EventHandler RecalibrationTimerUpdated; // time remaining to external recalibration
    public event EventHandler RecalibrationCycleFinished;
    public event EventHandler BeforeMeasuringStarted; // e.g. enable/disable referencing button
    public event EventHandler DeviceAdded;
    public event EventHandler DeviceRemoved;
    /// <summary>
    /// Its TimeUpdated and TimerCycleFinished events are re-raised as RecalibrationTimerUpdated and
    /// RecalibrationCycleFinished by the constructor.
    /// </summary>
    private RecalibrationTimer RecalibrationTimer { get; set; } = new RecalibrationTimer();
    /// <summary>
    /// AcquireSpectrum sets this to true before raising BeforeMeasuringStarted, so a handler can
    /// set it to false and cancel that acquisition before the device configuration is touched.
    /// </summary>
    public bool ContinueAction { get; set; } = true;

    public MeasurementManager(DeviceList device_list, ApoIdentFileSystem file_system)
    {
      MeasuringSync = new ProcessControl();
      // Created before the finder is built, so ReferenceControl is already set when finder events
      // wired in InitCombinedFinder call into it.
      ReferenceControl = new ReferencingControl();

      InitCombinedFinder(device_list, file_system);

      RecalibrationTimer.TimeUpdated += (sender, e) => RecalibrationTimerUpdated?.Invoke(sender, e);
      RecalibrationTimer.TimerCycleFinished += (sender, e) => RecalibrationCycleFinished?.Invoke(sender, e);
    }

    public void AddDeviceListEvents()
    {
      // Removing first means repeated calls leave each handler attached once; removing a handler
      // that was never attached has no effect.
      RemoveDeviceListEvents();

      Finder.DeviceList.DeviceAdded += OnDeviceAdded;
      Finder.DeviceList.DeviceRemoved += OnDeviceRemoved;
      Finder.DeviceRemoved += OnDeviceRemoved;
    }

    public void RemoveDeviceListEvents()
    {
      Finder.DeviceList.DeviceAdded -= OnDeviceAdded;
      Finder.DeviceList.DeviceRemoved -= OnDeviceRemoved;
      Finder.DeviceRemoved -= OnDeviceRemoved;
    }

    private void OnDeviceAdded(DeviceList list, string serial)
    {
      DeviceAdded?.Invoke(this, EventArgs.Empty);
    }

    private void OnDeviceRemoved(DeviceList list, string serial, string device_name)
    {
      DeviceRemoved?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The finder reports removal with a plain EventHandler, while the device list passes serial
    /// and name, so two overloads map both onto the same parameterless DeviceRemoved.
    /// </summary>
    private void OnDeviceRemoved(object sender, EventArgs e)
    {
      DeviceRemoved?.Invoke(this, EventArgs.Empty);
    }

    private void InitCombinedFinder(DeviceList device_list, ApoIdentFileSystem file_system)
    {
      Finder = new CombinedFinder(device_list, file_system);
      // The physical button starts measurements, and the finder's reference-wait and calibration
      // events drive ReferenceControl and MeasuringProgressed.
      Finder.FinderButton.MeasurementStarted += OnMeasurementStarted;

      Finder.WaitForExternalEmptyReference	+= OnWaitForExternalBlackReference;
      Finder.WaitForExternalWhiteReference	+= OnWaitForExternalWhiteReference;
      Finder.InternalCalibrationStarted			+= OnFinderInternalCalibrationStarted;
      Finder.InternalCalibrationFinished		+= OnFinderInternalCalibrationFinished;
      Finder.ExternalCalibrationFinished		+= OnExternalCalibrationFinished;
    }

    public void ChangeFinder(bool is_insert_finder)
    {
      // Only the flag changes here; GetMeasuringState and OnWaitForExternalWhiteReference read it
      // later to choose insert states.
      Finder.IsInsertActive = is_insert_finder;
      FinderChanged?.Invoke(this, EventArgs.Empty);
    }

    public void UpdateAfterSubstanceSelection(SubstanceManager substance_manager)
    {
      SubstanceCatalog = substance_manager.SubstancesCatalog;
      // Stamped at selection time; GetTestId uses it as the ID time when the substance cannot be
      // measured by NIR and no spectrum exists.
      NotMeasurableDate = DateTime.Now;

      if (SubstanceCatalog.ModelClass.SubstanceType == SubstanceType.Fluid)
      {
        // Fluids restart the finder's recalibration timestamp on each new selection.
        Finder.ResetRecalibrationTimestamp();
      }

      Finder.Creator      = substance_manager.GetModuleCreatorName(SubstanceCatalog.AnalysisType);
      Finder.AnalysisType = SubstanceCatalog.AnalysisType;

      // Any running countdown stops, which also clears HasFirstTransflectance.
      DeactivateRecalibrationTimer();
    }

    public string GetTestId()
    {
      // An incomplete measurement yields an empty ID rather than a time-based one.
      if (!IsComplete)
      {
        return string.Empty;
      }

      var time = NotMeasurableDate;
      if (IsNirMeasurable)
        time = ProcessedSpectrum.Timestamp;

      // Year % 100 keeps only the last two year digits, followed by month, day, a dash and time to
      // the second. It is not zero-padded, so a year ending in 05 contributes the single digit 5
      // and the ID is one character shorter.
      return (time.Year % 100).ToString() + time.ToString("MMdd-HHmmss");
    }

    public void Clear()
    {
      // Reset only clears this manager's state; Clear also resets the finder itself.
      Reset();
      Finder.Reset();
    }

    public void Reset()
    {
      DiscardMeasurement();

      SubstanceCatalog = null;
      DeactivateRecalibrationTimer();
      Finder.IsInsertActive = false;
    }

    public bool IsComplete
    {
      // Complete means a substance is selected and either a spectrum exists or the substance is
      // not NIR-measurable, in which case no spectrum is required.
      get { return (SubstanceCatalog != null && (ProcessedSpectrum != null || !IsNirMeasurable)); }
    }

    public bool IsReferencing
    {
      get { return (ReferenceControl.ReferencingType != ProgramState.None); }
    }

    public bool IsNirMeasurable
    {
      get { return (SubstanceCatalog != null && SubstanceCatalog.IsSelectedSubstanceNirMeasurable); }
    }

    public void DiscardMeasurement()
    {
      ProcessedSpectrum = null;

      ReferenceControl.Reset();

      // While the standard finder still awaits recalibration, discarding also forgets the first
      // transflectance, so IsRecalibrationTimerActive becomes false.
      if (Finder.IsStandardFinderRecalibrationPending)
        HasFirstTransflectance = false;
    }

    public event MeasurementInfo.MeasurementProgressedHandler MeasuringProgressed;

    private Spectrum processed_spectrum;

    public Spectrum ProcessedSpectrum
    {
      get { return this.processed_spectrum; }

      // Every assignment, including SetTestSpectrum, passes through this check; the field is
      // set only after the check passes, so a rejected spectrum is not stored.
      private set
      {
        if (value != null)
        {
          // Both conditions must hold to reject: YMax 0.015 with YMean 0.005 throws, while YMax
          // 0.03 passes whatever the mean is. Null skips the check, so clearing the spectrum
          // always works.
          if (System.Math.Abs(value.Absorbance.YMax()) < 0.02 &&
              System.Math.Abs(value.Absorbance.YMean()) < 0.01)
          {
            throw new Exception(Catalog.GetString("Invalid sample spectrum."));
          }
        }

        this.processed_spectrum = value;
      }
    }

    public bool MeasurceCycleIsRunning { get; set; }
    private ProcessControl MeasuringSync { get; set; }

    private Substance.SubstanceSelection.SubstancesCatalog SubstanceCatalog { get; set; }

    public DateTime NotMeasurableDate { get; private set; }

    public bool MeasurementProcessInterrupted { get; set; }

    private void OnMeasurementStarted(object sender, SGS.Benchtop.FinderButtonPolling.MeasurementStartedEventArgs e)
    {
      // Button presses are ignored when no device is present or the selected substance cannot be
      // measured by NIR.
      if (!Finder.DeviceExists) return;

      //### For the moment no measurement is possible without sample substance.

      if (!IsNirMeasurable)
        return;

      var pm = new MeasurementInfo()
      {
        MeasurementAction = this.GetMeasuringState(),
        IsExecuting       = true
      };

      switch (pm.MeasurementAction)
      {
        // In a reference state, listeners are told the pre-measuring step is needed and the wait
        // started by OnWaitForExternal... is released.
        case ProgramState.MeasuringBlackReference:
        case ProgramState.MeasuringWhiteReference:
        case ProgramState.MeasuringWhiteInsertReference:
          {
            MeasuringProgressed?.Invoke(pm, true);
            ReferenceControl.StopWaitingForReference();
          }
          break;

        default:
          // For sample states, the button event itself decides whether the pre-measuring step is
          // needed.
          MeasuringProgressed?.Invoke(pm, e.BeforeMeasuringNeed);
          break;
      }
    }

    private void OnWaitForExternalBlackReference()
    {
      // The state is set first so GetMeasuringState returns the reference type while the wait is
      // in progress.
      ReferenceControl.SetState(ProgramState.MeasuringBlackReference);

      var pm = new MeasurementInfo()
      {
        IsExecuting       = false,
        MeasurementAction = ProgramState.MeasuringBlackReference
      };

      MeasuringProgressed?.Invoke(pm, true);

      // The button leaves its measure cycle before the wait, so the next press can reach
      // OnMeasurementStarted and release it through StopWaitingForReference.
      Finder.FinderButton.LeaveMeasureCycle();
      ReferenceControl.WaitForReference();
      ReferenceControl.CheckForAbortReferencing();
    }

    private void OnWaitForExternalWhiteReference()
    {
      // The insert finder switch picks which white reference is awaited.
      ProgramState action_white = Finder.IsInsertActive ?  ProgramState.MeasuringWhiteInsertReference : ProgramState.MeasuringWhiteReference;
      ReferenceControl.SetState(action_white);

      var pm = new MeasurementInfo()
      {
        IsExecuting       = false,
        MeasurementAction = action_white
      };
      MeasuringProgressed?.Invoke(pm, true);

      Finder.FinderButton.LeaveMeasureCycle();
      ReferenceControl.WaitForReference();
      ReferenceControl.CheckForAbortReferencing();
    }

    private void OnExternalCalibrationFinished(bool success)
    {
      // Referencing state is cleared whether calibration succeeded or not.
      ReferenceControl.Reset();
    }

    private void OnFinderInternalCalibrationStarted()
    {
      MeasurementInfo pm = new MeasurementInfo()
      {
        IsExecuting = true,
        MeasurementAction = ProgramState.MeasuringInternalRecalibration
      };

      MeasuringProgressed?.Invoke(pm, true);
    }

    private void OnFinderInternalCalibrationFinished()
    {
      // Nothing follows these checks, so the handler has no effect in either branch.
      if (!Finder.FinderExists)
        return;

      if (!SubstanceCatalog.IsSubstanceSelected || SubstanceCatalog.ModelClass.SubstanceType != SubstanceType.Fluid)
        return; // measurement action goes on to measure transflectance
    }

    public void AcquireSpectrum(bool fluid, bool need_before_check)
    {
      ContinueAction = true;

      if (need_before_check)
        BeforeMeasuringStarted?.Invoke(this, EventArgs.Empty);

      if (!ContinueAction)
        return;

      // The finder's averaging count applies only to this acquisition; the device's previous value
      // is written back afterwards, also when acquiring or processing throws.
      var old_average = Finder.Device.CurrentConfig.Average;
      Finder.Device.CurrentConfig.Average = Finder.GetAverage();
      Finder.Device.WriteConfig();

      try
      {
        // Acquire, save the raw sample spectrum, then process; if processing yields a spectrum the
        // ProcessedSpectrum setter rejects, the exception passes through the finally block and the
        // raw spectrum is already saved.
        Finder.Current.Acquire(fluid);
        Finder.Current.SaveReferenceSpectrum(Finder.Current.CurrentSampleSpectrum, fluid ? Spectroscopy.SpectrumType.Fluid : Spectroscopy.SpectrumType.Normal);

        ProcessedSpectrum = Finder.Current.Process(fluid, false);
      }
      finally
      {
        Finder.Device.CurrentConfig.Average = old_average;
        Finder.Device.WriteConfig();
      }
    }

    public void AcquireTransflectance()
    {
      // Read before acquiring so the check below can tell whether referencing was pending when
      // this transflectance started.
      bool referencing_finished_before = Finder.Current.ReferencingIsPending;

      Finder.Current.AcquireExternalTransflectanceReference();

      // Throws when referencing was pending beforehand and the finder reports recalibration
      // pending afterwards; in other cases the acquisition stands.
      if (referencing_finished_before && Finder.Current.RecalibrationIsPending)
      {
        throw new Exception(Catalog.GetString("Referencing must be finished a short time period (max. 35 Minutes) after acquisition of the first spectrum. This condition was not fulfilled. Please repeat measurement."));
      }
    }

    public void SaveErrorSampleSpectrum()
    {
      try
      {
        // The spectrum type follows the selected substance type, as in AcquireSpectrum, and the
        // third argument is true only on this path.
        Finder.Current.SaveReferenceSpectrum(Finder.Current.CurrentSampleSpectrum,
          SubstanceCatalog.ModelClass.SubstanceType == SubstanceType.Fluid
          ? Spectroscopy.SpectrumType.Fluid
          : Spectroscopy.SpectrumType.Normal, true);
      }
      catch { }
    }

    /// <summary>
    /// Order decides the result: a running reference overrides the substance mode, fluid and insert
    /// substance types come before the insert finder switch, and identification (solid) comes before
    /// quantification with a sample form. Anything left is cannabis.
    /// </summary>
    public ProgramState GetMeasuringState()
    {
      if (SubstanceCatalog == null)
        return ProgramState.None;

      if (!SubstanceCatalog.IsSubstanceSelected)
        return ProgramState.None;

      // Checked before the finder, so a non-measurable substance is reported as NotMeasurable even
      // with no finder present.
      if (!IsNirMeasurable)
        return ProgramState.NotMeasurable;

      if (!Finder.FinderExists)
        return ProgramState.None;

      if (ReferenceControl.ReferencingType != ProgramState.None)
        return ReferenceControl.ReferencingType;

      if (SubstanceCatalog.ModelClass.SubstanceType == SubstanceType.Fluid)
      {
        // Fluids first need a transflectance while standard finder recalibration is pending, and
        // the finder variant picks which transflectance state applies.
        if (Finder.IsStandardFinderRecalibrationPending)
          return Finder.IsFinderSD ? ProgramState.MeasuringTransflectanceAu
                                   : ProgramState.MeasuringTransflectance;
        else
          return ProgramState.MeasuringFluid;
      }
      else if (SubstanceCatalog.ModelClass.SubstanceType == SubstanceType.Insert)
        return ProgramState.MeasuringInsert;

      if (Finder.IsInsertActive)
        return ProgramState.MeasuringInsert;

      if (SubstanceCatalog.AnalysisType == AnalysisType.Identification)
        return ProgramState.MeasuringSolid;

      if (SubstanceCatalog.ModelClass.PlsnApplication?.SampleForm != null)
        return ProgramState.MeasuringQuantification;

      return ProgramState.MeasuringCannabis;
    }

    public bool CanMeasureInsert()
    {
      if (SubstanceCatalog == null)
        return false;

      // A running reference blocks insert measurement, as do non-measurable substances,
      // identification, and any substance type other than Normal.
      if (IsReferencing)
        return false;

      if (!IsNirMeasurable)
        return false;

      if (SubstanceCatalog.AnalysisType == AnalysisType.Identification)
        return false;

      if (SubstanceCatalog.ModelClass.SubstanceType != SubstanceType.Normal)
        return false;

      // The remaining cases allow an insert if the finder model supports it or the substance
      // itself does.
      return (Finder.IsApoIdent_2_1 || SubstanceCatalog.Substance.CanInsert);
    }

    public void ActivateRecalibrationTimer()
    {
      HasFirstTransflectance = true;
      // Timeout and start stamp are copied from the finder each time before polling starts, so the
      // countdown follows the finder's current recalibration time.
      RecalibrationTimer.RecalibrationTimeoutMilliSeconds = Finder.RecalibrationTimmeoutMilliSeconds;
      RecalibrationTimer.RecalibrationTimeStamp = Finder.RecalibrationTimeStamp;

      RecalibrationTimer.StartPolling();
    }

    public void DeactivateRecalibrationTimer()
    {
      RecalibrationTimer.StopPolling();
      HasFirstTransflectance = false;
    }

    /// <summary>
    /// The countdown counts as active only after a first transflectance and not while a reference
    /// is being measured.
    /// </summary>
    public bool IsRecalibrationTimerActive { get { return HasFirstTransflectance && !IsReferencing; } }

    /// Access to finder functionality.
    public ComplexFinder.ICombinedFinder Finder { get; private set; }

    public ReferencingControl ReferenceControl { get; private set; }

    private bool HasFirstTransflectance { get; set; }

    public void SetTestSpectrum(Spectrum spectrum)
    {
      ProcessedSpectrum = spectrum;
    }
  }
}
