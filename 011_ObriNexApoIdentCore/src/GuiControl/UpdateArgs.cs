/*
 * Describes one GUI update request. For each of seven screen sections (menu, pharmacy, substance,
 * specimen, measuring, result and protocol) it holds an UpdateCategory saying what to do. It also
 * carries program state, splash screen state, status bar values and optional callbacks. Every
 * instance gets its own DialogArgs and a local creation time stamp. GetResetArg and
 * GetReloadAllArg build instances with all seven sections set alike.
 */
using System;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.GuiExtensions;

namespace Obrinex.ApoIdentCore.GuiControl
{
  public class UpdateArgs : UpdateArgsTemplate<DialogArgs>
  {
    public DateTime TimeStamp;

    public UpdateArgs()
    {
      DialogArgs = new DialogArgs();
      TimeStamp = DateTime.Now;
    }

    public static UpdateArgs GetResetArg()
    {
      return new UpdateArgs
      {
        Menu = UpdateCategory.Reset,
        Pharmacy = UpdateCategory.Reset,
        Substance = UpdateCategory.Reset,
        Specimen = UpdateCategory.Reset,
        Measuring = UpdateCategory.Reset,
        Result = UpdateCategory.Reset,
        Protocol = UpdateCategory.Reset
      };
    }

    public static UpdateArgs GetReloadAllArg()
    {
      return new UpdateArgs
      {
        Menu = UpdateCategory.All,
        Pharmacy = UpdateCategory.All,
        Substance = UpdateCategory.All,
        Specimen = UpdateCategory.All,
        Measuring = UpdateCategory.All,
        Result = UpdateCategory.All,
        Protocol = UpdateCategory.All
      };
    }

    public UpdateCategory Menu { get; set; }

    public UpdateCategory Pharmacy { get; set; }

    public UpdateCategory Substance { get; set; }

    public UpdateCategory Specimen { get; set; }

    public UpdateCategory Measuring { get; set; }

    public UpdateCategory Result { get; set; }

    public UpdateCategory Protocol { get; set; }

    public ProgramState AnimationType { get; set; }

    public SplashScreenState SplashScreenState { get; set; }

    public string RecalibrationTimeLeft = string.Empty;

    /// <summary>
    /// Not created by the constructor, so it stays null unless the caller assigns one.
    /// </summary>
    public StatusBarInfo StatusBarInfo { get; set; }

    public bool IsMeasuring { get; set; } = false;

    public bool ClearLastError { get; set; } = false;

    /// <summary>
    /// Null by default; a caller that invokes it has to check for null first, since invoking null
    /// throws.
    /// </summary>
    public Action<string, bool> StarteCannabisMeasuring { get; set; } = null;

    public Action FollowAction { get; set; } = null;
  }
}
