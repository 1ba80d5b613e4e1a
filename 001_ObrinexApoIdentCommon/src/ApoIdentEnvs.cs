using System;

namespace Obrinex.ApoIdentCommon
{
  /// <summary>
  /// Switches read from environment variables, for service and development use.
  /// </summary>
  public static class ApoIdentEnvs
  {
    private const string NO_FINDER_PLAUSIBILITY_CHECK = "APOIDENT_NO_FINDER_PLAUSIBILITY_CHECK";
    private const string AVERAGE_ON = "APOIDENT_AVERAGE_ON";
    private const string AVERAGE = "APOIDENT_AVERAGE";

    /// <summary>
    /// True unless APOIDENT_NO_FINDER_PLAUSIBILITY_CHECK is "1", which turns the Finder's
    /// plausibility checks off.
    /// </summary>
    public static bool NoFinderPlausibilityCheckOff
    {
      get { return Environment.GetEnvironmentVariable(NO_FINDER_PLAUSIBILITY_CHECK) != "1"; }
    }

    /// <summary>
    /// APOIDENT_AVERAGE_ON is "1": the averaging count is taken from APOIDENT_AVERAGE.
    /// </summary>
    public static bool AvergeOn
    {
      get { return Environment.GetEnvironmentVariable(AVERAGE_ON) == "1"; }
    }

    /// <summary>
    /// The averaging count in APOIDENT_AVERAGE; throws when it is not set or not a number.
    /// </summary>
    public static ushort Average
    {
      get { return ushort.Parse(Environment.GetEnvironmentVariable(AVERAGE)); }
    }
  }
}
