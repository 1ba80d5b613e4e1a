/*
 * Reads the test spectrum from a CSV file embedded in this assembly under a fixed manifest
 * resource name.
 */
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.IO;
using System.Reflection;

namespace Obrinex.ApoIdentCore.SoftwareDevelopment
{
    public static class SpectrumLoader
    {
        public static Spectrum GetTestSpectrum()
        {
            var resource_name = @"Obrinex.ApoIdentCore.SoftwareDevelopment.Spectra.Spectrum.csv";
            return CSV.Read(Assembly.GetExecutingAssembly().GetManifestResourceStream(resource_name));
        }
    }
}
