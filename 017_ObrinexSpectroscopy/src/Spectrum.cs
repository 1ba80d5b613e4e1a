using System;
using System.Globalization;
using Obrinex.Common;

namespace Obrinex.Spectroscopy
{
    /// <summary>
    /// One measured spectrum: its absorbance data set, how and when it was taken, a free comment
    /// and how a plot draws it. The spectrum and its absorbance share the Id, so a plot finds the
    /// absorbance it shows by the spectrum's Id.
    /// </summary>
    public class Spectrum
    {
        #region Constructors

        public Spectrum(DataSet absorbance)
        {
            Absorbance = absorbance;
            Id = absorbance.Id;
            Timestamp = DateTime.Now;
        }

        #endregion Constructors

        #region Properties

        public string Id { get; set; }

        public DataSet Absorbance { get; set; }

        public DateTime Timestamp { get; set; }

        public string Creator { get; set; } = string.Empty;

        public ProbeType ProbeType { get; set; }

        public SpectrumType SpectrumType { get; set; }

        /// <summary>
        /// Free text, may span several lines.
        /// </summary>
        public string Comment { get; set; } = string.Empty;

        /// <summary>
        /// Culture that numbers of this spectrum are written in.
        /// </summary>
        public CultureInfo CultureInfo { get; set; } = CultureInfo.InvariantCulture;

        public string Label { get; set; }

        public Color Color { get; set; } = Color.EMPTY;

        public LineStyle LineStyle { get; set; }

        public float LineWidth { get; set; }

        public int ZOrder { get; set; }

        #endregion Properties
    }
}
