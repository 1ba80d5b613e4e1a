/*
 * Runs a device warm-up that keeps reading the temperature and exercising the spectrometer until a
 * target temperature is reached, reporting progress through events and an optional idle callback.
 * Start drives the sequence: InitParameter picks the temperature source and target and ends early
 * when the temperature can't be read or is already high enough, then a loop alternates a progress
 * check, a stall check and a WarmUp pass. State is shared with callers: WarmupStateChanged fires
 * on each change, and a QuitRequested handler can set State to Finished to stop the loop.
 * FinishWarmUp runs from the finally block to restore device settings and publish the final state.
 */
using System;
using System.Linq;
using System.Text;
using Obrinex.SGS.Benchtop;
using Obrinex.SGS;
using Obrinex.SGS.SerialInterface;
using System.Threading.Tasks;
using Obrinex.Spectroscopy;
using System.Threading;

namespace Obrinex.ApoIdentCommon
{
  /// <summary>
  /// Thrown when the temperature stops rising or a heating error is forced; Start rethrows it so
  /// the warm-up ends as Failed.
  /// </summary>
  public class WarmupException : Exception
  {
    public WarmupException()
      : base()
    {
    }


    public WarmupException(string msg)
      : base(msg)
    {
    }


    public WarmupException(string msg, Exception inner)
      : base(msg, inner)
    {
    }
  }


  public class DeviceWarmup
  {
    private Finder   Finder {get; set;}
    private IDevice  Device {get; set;}

    /// <summary>
    /// Optional callback invoked during waits and after each progress update; when null nothing is
    /// called.
    /// </summary>
    private IdleTaskHandler Task {get; set;}

    public event EventHandler WarmupStateChanged;
    /// <summary>
    /// Raised while waiting and measuring so a handler can set State to Finished and end the
    /// warm-up early.
    /// </summary>
    public event EventHandler QuitRequested;


    private bool ReadFinderTemperature {get; set;}
    /// <summary>
    /// Counts consecutive readings that did not rise above the previous one.
    /// </summary>
    private int  NotIncreasedCounter   {get; set;}

    public double MinTemperature     {get; private set;}

    private double StartTemperature  {get; set;}
    private double LastTemperature   {get; set;}

    public  double CurrentTemperature {get; private set;}

    /// <summary>
    /// Progress between StartTemperature and MinTemperature, clamped to the range 0.0 to 1.0.
    /// </summary>
    public double Fraction {get; private set;}

    public bool WarmupSuccess
    {
      get
      {
        // Exception is only set by Start's outer catch, so success means no failure was recorded.
        return Exception == null;
      }
    }

    public System.Exception Exception {get; private set;}
    /// <summary>
    /// The public setter lets event handlers set Finished to stop the loop.
    /// </summary>
    public WarmupState State {get; set;}


    public DeviceWarmup(Finder finder, IdleTaskHandler task = null)
    {
      Finder = finder;
      Device = finder.Device;
      Task   = task;
    }


    /// <summary>
    /// Chooses the target: 20.0 via ReadStatus by default; protocol versions 0.x below 0.13 read
    /// the finder temperature against 15.0; the FineTemperatureMonitor feature uses the device's
    /// setpoint via ReadStatus; APOIDENT_FORCE_WARMUP=1 overrides all of these with 45.0.
    /// </summary>
    private void InitParameter()
    {
      ReadFinderTemperature = false;
      MinTemperature        = 20.0;
      NotIncreasedCounter   = 0;

      if ((Device.ProtocolVersion.Major == 0) && (Device.ProtocolVersion.Minor < 13))
      {
        ReadFinderTemperature = true;
        MinTemperature        = 15.0;
      }

      // Waits for the device to go idle before its temperature control settings are read.
      Device.WaitForIdle(10000);

      if (Finder.HardwareFeatures.HasFlag(HardwareFeatures.FineTemperatureMonitor))
      {
        Device.ReadTemperatureControlInfo(out var spectrometerRegulationMode, out var spectrometerRegulationSetting, out var spectrometerSetpointTemperatureInCelsius);
        MinTemperature = spectrometerSetpointTemperatureInCelsius;
        ReadFinderTemperature = false;
      }

      var force_warmup = Environment.GetEnvironmentVariable("APOIDENT_FORCE_WARMUP");

      if (force_warmup == "1")
        MinTemperature = 45.0;

      // Order matters: the start reading must exist before the already-warm check, and either step
      // may set Finished so Start skips the loop.
      InitStartTemperature();
      CheckInitialStartTemperature();
    }


    private void ReadTemperature()
    {
      if (ReadFinderTemperature)
        CurrentTemperature = Device.ReadFinderTemperature();
      else
        CurrentTemperature = Device.ReadStatus();
    }

    private void InitStartTemperature()
    {
      try
      {
        ReadTemperature();

        StartTemperature = CurrentTemperature;
        LastTemperature  = CurrentTemperature;
      }
      catch (Exception e) when (e is NotSupportedException || e is NotImplementedException)
      {
        // A device that can't report temperature ends as NotSupported; handlers see that state
        // before it is replaced by Finished.
        Console.WriteLine("Cannot execute device warm-up: {0}", e.Message);

        State = WarmupState.NotSupported;
        WarmupStateChanged?.Invoke(this, EventArgs.Empty);
        State = WarmupState.Finished;
      }
    }

    private void CheckInitialStartTemperature()
    {
      if (State == WarmupState.Finished)
        return;

      // IsWarmedUp also runs SetFraction, so a WarmingUp event fires before NoNeed when this check
      // succeeds.
      if (IsWarmedUp())
      {
        Console.WriteLine("No need for executing device warm-up - device is already warmed up.");

        State = WarmupState.NoNeed;
        WarmupStateChanged?.Invoke(this, EventArgs.Empty);
        State = WarmupState.Finished;
      }
    }


    /// <summary>
    /// Throws once five readings in a row fail to rise, and any rise resets the count; e.g.
    /// starting at 30.0, readings 30.0 and 29.9 count to 2, then 30.1 resets it to 0.
    /// </summary>
    private void CheckTemperatureUpgrade()
    {
      if (CurrentTemperature <= LastTemperature)
      {
        NotIncreasedCounter++;

        if (NotIncreasedCounter == 5)
        {
          var text = Unix.Catalog.GetString("Measured temperature does no longer increase.");
          throw new WarmupException(text);
        }
      }
      else
      {
        NotIncreasedCounter = 0;
      }

      LastTemperature = CurrentTemperature;
    }


    private void SetFraction()
    {
      if (State == WarmupState.Finished)
        return;

      // For example, start 25.0, target 40.0 and reading 31.0 give (31 - 25) / (40 - 25) = 0.4;
      // readings below the start or past the target are clamped to 0 or 1.
      Fraction = (CurrentTemperature - StartTemperature) / (MinTemperature - StartTemperature);

      if (Fraction > 1.0) Fraction = 1.0;
      if (Fraction < 0.0) Fraction = 0.0;

      Console.WriteLine("Spectrometer temperature: {0:f2} / ({1:f2}) -- continue warm-up",
        CurrentTemperature, MinTemperature);

      State = WarmupState.WarmingUp;
      WarmupStateChanged?.Invoke(this, EventArgs.Empty);
      Task?.Invoke();
    }


    /// <summary>
    /// With FineTemperatureMonitor this pass only waits, 100 steps of 200 ms, giving the idle
    /// callback and QuitRequested a turn on each step; otherwise it resets references, recalibrates
    /// with errors ignored, moves to position 4 and runs up to five pairs of Single calls.
    /// </summary>
    private void WarmUp()
    {
      if (Finder.HardwareFeatures.HasFlag(HardwareFeatures.FineTemperatureMonitor))
      {
        for (var i = 0; i < 100; ++i)
        {
          Task?.Invoke();
          Thread.Sleep(200);

          QuitRequested?.Invoke(this, EventArgs.Empty);

          if (State == WarmupState.Finished)
            break;
        }
      }
      else
      {
        Finder.ResetReferences();

        try
        {
          Finder.RecalibrateInternal(false);
        }
        catch
        {
        }

        Device.SetFinderPosition(4, Task, false);

        for (var i = 0; i < 5; ++i)
        {
          Device.Single(true, Task);

            // Checked after each Single call, so a quit request ends the pass without finishing
            // the pair.
            QuitRequested?.Invoke(this, EventArgs.Empty);
          if (State == WarmupState.Finished) break;

          Device.Single(false, Task);

          QuitRequested?.Invoke(this, EventArgs.Empty);
          if (State == WarmupState.Finished) break;
        }
      }

      Console.WriteLine("Spectrometer temperature: {0:f2}", CurrentTemperature);
    }


    /// <summary>
    /// Restores internal exception handling first; the shutdown steps for FineTemperatureMonitor
    /// finders ignore errors so the final state is still set.
    /// </summary>
    private void FinishWarmUp()
    {
      try
      {
        Device.DisableInternalExceptionHandling = false;

        if (Finder.HardwareFeatures.HasFlag(HardwareFeatures.FineTemperatureMonitor))
        {
          Device.WaitForIdle(15000);
          Device.SetFinderLightSource(false);
          Device.SetFinderStatus(FinderStatusType.Idle);
        }
      }
      catch {}

      // A failed warm-up keeps State as Failed and puts the finder into its shutdown error status;
      // otherwise Finished is published.
      if (State == WarmupState.Failed)
      {
        try
        {
          Device.SetFinderStatus(FinderStatusType.ShutdownErrorState);
        }
        catch {}
      }
      else
      {
        State = WarmupState.Finished;
        WarmupStateChanged?.Invoke(this, EventArgs.Empty);
      }
    }


    public void Start()
    {
      Console.WriteLine("\tDevice warm-up...");

      State = WarmupState.Begin;
      WarmupStateChanged?.Invoke(this, EventArgs.Empty);

      try
      {
        InitParameter();

        // InitParameter sets Finished when the temperature can't be read or is already at target,
        // so the warm-up loop is skipped.
        if (State == WarmupState.Finished)
        {
          FinishWarmUp();
          return;
        }

        // FineTemperatureMonitor finders are put into reference-scan status (errors ignored),
        // moved to position 4 and given the light source before the loop.
        if (Finder.HardwareFeatures.HasFlag(HardwareFeatures.FineTemperatureMonitor))
        {
          Device.WaitForIdle(15000);

          try
          {
            Device.SetFinderStatus(FinderStatusType.ReferenceScan);
          }
          catch {}

          Device.SetFinderPosition(4);
          Device.SetFinderLightSource(true);
        }

        // ignore exceptions inside SGS; Don't do this outside a warm-up!
        Device.DisableInternalExceptionHandling = true;

        // IsWarmedUp is evaluated first, so every check reads the temperature, updates progress
        // and sleeps 3000 ms, even when HCL_NO_TEMPERATURE_STABILIZATION=1 then ends the loop.
        while (!IsWarmedUp(3000) && (State != WarmupState.Finished) && Environment.GetEnvironmentVariable("HCL_NO_TEMPERATURE_STABILIZATION") != "1")
        {
          try
          {
            var set_heating_error = Environment.GetEnvironmentVariable("HCL_SET_HEATING_ERROR");

            // HCL_SET_HEATING_ERROR=1 raises the same error as a stalled temperature.
            if (set_heating_error == "1")
            {
              var text = Unix.Catalog.GetString("Measured temperature does no longer increase.");
              throw new WarmupException(text);
            }

            CheckTemperatureUpgrade();
            WarmUp();
          }
          catch (InvalidSpectrumException e)
          {
            // Catch clauses match in order: InvalidSpectrumException is logged and the loop goes
            // on, SgsException and WarmupException are rethrown to end the warm-up as Failed, and
            // anything else is only logged.
            Console.WriteLine("Exception while instrument warm-up: " + e.ToString());
          }
          catch (Exception e) when (e is SgsException || e is WarmupException)
          {
            throw;
          }
          catch (Exception e)
          {
            Console.WriteLine("Exception while instrument warm-up: " + e.ToString());
          }
        }
      }
      catch (Exception e)
      {
        // Records the failure for WarmupSuccess and Exception before FinishWarmUp runs in the
        // finally block.
        Exception = e;
        State     = WarmupState.Failed;

        WarmupStateChanged?.Invoke(this, EventArgs.Empty);

        Console.WriteLine("Exception while instrument warm-up: " + e.ToString());
      }
      finally
      {
        FinishWarmUp();
      }
    }


    /// <summary>
    /// Any read error counts as not warmed up; show_delayed_ms pauses after the progress update,
    /// which paces each loop pass.
    /// </summary>
    private bool IsWarmedUp(int show_delayed_ms = 0)
    {
      try
      {
        ReadTemperature();
        SetFraction();

        Thread.Sleep(show_delayed_ms);
        return CurrentTemperature >= MinTemperature;
      }
      catch
      {
        return false;
      }
    }

    }
}
