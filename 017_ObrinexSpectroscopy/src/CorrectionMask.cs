using System;

namespace Obrinex.Spectroscopy
{
    /// <summary>
    /// Corrections a Finder applies to its raw spectra; combined with '|'.
    /// </summary>
    [Flags]
    public enum CorrectionMask
    {
        TemperatureCorrection = 1,
        IntegrationTimeCorrection = 2,
        DimmerCorrection = 4
    }
}
