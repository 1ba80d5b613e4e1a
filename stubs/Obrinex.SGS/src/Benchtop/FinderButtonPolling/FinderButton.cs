// Stand-in for the Finder spectrometer driver library (Obrinex.SGS.Benchtop.FinderButtonPolling):
// the measuring button of a Finder and the conditions a program sets for it. The simulated
// Finder has no physical button, so measurements start through StartMeasuringFromExtern only.
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Obrinex.SGS.Benchtop.FinderButtonPolling
{
  public class MeasurementStartedEventArgs : EventArgs
  {
    public MeasurementStartedEventArgs(bool before_measuring_need)
    {
      BeforeMeasuringNeed = before_measuring_need;
    }

    /// <summary>
    /// The program is to run its checks before measuring.
    /// </summary>
    public bool BeforeMeasuringNeed { get; }
  }

  /// <summary>
  /// One condition for measuring; the state template reports each change of IsActive.
  /// </summary>
  public class FinderButtonStateProperty
  {
    private bool is_active;

    public FinderButtonStateProperty(bool is_active)
    {
      this.is_active = is_active;
    }

    internal event EventHandler Changed;

    public bool IsActive
    {
      get { return is_active; }
      set
      {
        if (is_active == value)
          return;
        is_active = value;
        Changed?.Invoke(this, EventArgs.Empty);
      }
    }
  }

  /// <summary>
  /// The conditions for measuring; a program derives its own set from it. Every
  /// FinderButtonStateProperty of the derived class is watched.
  /// </summary>
  public class FinderButtonStateTemplate
  {
    public FinderButtonStateTemplate()
    {
      var properties = GetType().GetProperties().Where(p => p.PropertyType == typeof(FinderButtonStateProperty));
      foreach (var property in properties)
      {
        ((FinderButtonStateProperty)property.GetValue(this)).Changed += (sender, e) => MeasuringConditionStateChanged?.Invoke(sender, e);
      }
    }

    public event EventHandler MeasuringConditionStateChanged;

    public FinderButtonStateProperty IsNoQuitRequested { get; } = new FinderButtonStateProperty(true);

    public FinderButtonStateProperty IsMainWindowTopLevel { get; } = new FinderButtonStateProperty(true);
  }

  public class FinderButton<T> where T : FinderButtonStateTemplate, new()
  {
    public event EventHandler<MeasurementStartedEventArgs> MeasurementStarted;

    public T FinderButtonState { get; } = new T();

    private IDevice Device { get; set; }

    public void Init(IDevice device)
    {
      Device = device;
    }

    public void Reset()
    {
      Device = null;
    }

    /// <summary>
    /// Starts a measurement as a button press would: MeasurementStarted is raised on a worker
    /// thread, so a long measurement does not hold up the caller.
    /// </summary>
    public void StartMeasuringFromExtern(bool before_measuring_need)
    {
      if (Device == null)
        return;
      Task.Run(() => MeasurementStarted?.Invoke(this, new MeasurementStartedEventArgs(before_measuring_need)));
    }

    /// <summary>
    /// Ends the current press so that the next one counts; without a physical button there is
    /// no press to release.
    /// </summary>
    public void LeaveMeasureCycle()
    {
    }
  }
}
