/*
 * Holds the text, progress and warm-up temperature values for one status bar update.
 */
namespace Obrinex.ApoIdentCore.GuiControl
{
  public class StatusBarInfo
  {
    private bool? progress_visible = null;

    public StatusBarInfo() { }

    public bool? ProgressBarVisible
    {
      get
      {
        // A progress value overrides the stored flag: with Progress set to 0.5 the bar reads as
        // visible even after false was assigned, and without one the stored value, possibly null,
        // is returned.
        if (Progress.HasValue)
          return true;

        return progress_visible;
      }

      set
      {
        progress_visible = value;
      }
    }

    public string State { get; set; }

    public string DeviceInfoText { get; set; }

    public double? Progress { get; set; } = null;

    public double? WarmupMinTemperature { get; set; } = null;

    public double? WarmupCurrentTemperature { get; set; } = null;
  }
}
