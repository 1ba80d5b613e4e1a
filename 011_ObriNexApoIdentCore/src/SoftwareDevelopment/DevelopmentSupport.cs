/*
 * Carries the development mode and the sample report data used in test mode. IsTestMode is true
 * for any Mode other than None, and the substance manager also requires the Report flag before
 * using report data. InitReportData loads the embedded test spectrum and builds one instance of
 * each report data type, and GetReportData reads those instances, so it needs InitReportData to
 * have run.
 */
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCore.SoftwareDevelopment.Spectra;
using Obrinex.SGS;
using Obrinex.Spectroscopy;
using System;
using System.Linq;

namespace Obrinex.ApoIdentCore.SoftwareDevelopment
{
    public class DevelopmentSupport
    {
        public bool IsTestMode
        {
            get
            {
                return Mode != DevelopmentMode.None;
            }
        }

        public Spectrum TestSpectrum { get; private set; }
        public DevelopmentMode Mode { get; private set; }

        public IdentificationReoprtData IdentificationReoprtData { get; private set; }
        public CannabisReportData CannabisReportData { get; private set; }
        public GenericReportData MinoxidilReportData { get; private set; }

        public DevelopmentSupport()
        {
            if (Mode.HasFlag(DevelopmentMode.Report))
            {
                InitReportData();
            }
        }

        public void InitReportData()
        {
            TestSpectrum = SpectrumLoader.GetTestSpectrum();
            IdentificationReoprtData = new IdentificationReoprtData();
            CannabisReportData = new CannabisReportData();
            MinoxidilReportData = new GenericReportData();
        }

        /// <summary>
        /// Cannabis ids are checked before generic ones. Any id in neither set falls back to the
        /// identification data, so after InitReportData the result is never null.
        /// </summary>
        public IAnalysisId GetReportData(string model_class_id)
        {
            if (CannabisReportData.Ids.Contains(model_class_id))
            {
                return CannabisReportData;
            }

            if (MinoxidilReportData.Ids.Contains(model_class_id))
            {
                return MinoxidilReportData;
            }

            return IdentificationReoprtData;
        }

    }
}
