using System.Reflection;
using Obrinex.Spectroscopy;

namespace Obrinex.ApoIdentCore.SectionManager.Measurement.Simulator
{
  /// <summary>
  /// Simulate a measured spectrum independent from device connections.
  /// To work you have to set environment variable 'APOIDENT_SIMULATE_MEASURING' with one of the following
  /// values:
  /// wasser, harnstoff, thc_type, balance_type, cbd_type, not_defined, no_trust
  /// </summary>
  public class SpectrumSimulator
  {
    /// <summary>
    /// Returns null unless the environment variable, compared case-insensitively, names one of the
    /// known spectra; SimulationModeOn relies on that null.
    /// </summary>
    public static Spectrum LoadSpectrum()
    {
      string name;

      var simulate = (System.Environment.GetEnvironmentVariable("APOIDENT_SIMULATE_MEASURING") ?? string.Empty).ToLower();

      switch (simulate)
      {
        case "wasser":
          name = "wasser";
          break;

        case "harnstoff":
          name = "harnstoff";
          break;

        case "thc_type":
          name = "thc_type";
          break;

        case "balance_type":
          name = "balance_type";
          break;

        case "cbd_type":
          name = "cbd_type";
          break;

        case "not_defined":
          name = "not_defined";
          break;
        
        case "no_trust":
          name = "no_trust";
          break;

        default:
          return null;
      }

      name += ".csv";
      // The embedded resource prefix uses the Measuring namespace, not Measurement; renaming
      // either side breaks the lookup.
      name = "Obrinex.ApoIdentCore.SectionManager.Measuring.Simulator." + name;

      using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
      {
        return Obrinex.Spectroscopy.IO.CSV.Read(stream);
      }
    }

    /// <summary>
    /// Every read reloads and parses the CSV resource, so this is not a cheap flag.
    /// </summary>
    public static bool SimulationModeOn { get => LoadSpectrum() != null; }

  }
}
