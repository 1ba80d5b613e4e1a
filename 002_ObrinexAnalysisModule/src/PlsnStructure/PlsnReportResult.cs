/*
 * Builds the text shown for one model's result, in a plain variant and an HTML-bold variant.
 * Callers set PlsnModelData, PlsnSep, PlsnSingleResult and HasValidResult and then call Update,
 * which picks one of three states. With no result yet, only the label is shown. An invalid result
 * shows the label with n/a. A valid result shows the label, the content, and a ± band of
 * NumberOfSigma standard errors.
 */
using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.Common;
using Obrinex.Unix;

namespace Obrinex.AnalysisModule.PlsnStructure
{
    /// <summary>
    /// Contains the result data for one substance for one sample and its display caption.
    /// </summary>
    public class PlsnReportResult
    {
        private const string HTML_BOLD_DTART_TAG = "<b>";
        private const string HTML_BOLD_END_TAG = "</b>";
        /// <summary>
        /// Two en spaces separate the label from the value.
        /// </summary>
        private const string SPACER = "\u2002\u2002";

        #region Public Methods

        /// <summary>
        /// Must be called again after any input property changes, because DisplayResult and
        /// HtmlDispayResult are not recomputed otherwise. A null single result takes precedence
        /// over HasValidResult.
        /// </summary>
        public void Update()
        {
            if (PlsnSingleResult == null)
            {
                SetPreResult();
            }
            else
            {
                if (!HasValidResult)
                    SetNoValidResult();
                else
                    SetValidResult();
            }
        }

        private void SetPreResult()
        {
            // Both outputs become the label itself, which may be null here. The other two states
            // replace a null label with an empty string.
            DisplayResult = PlsnModelData.Label;
            HtmlDispayResult = PlsnModelData.Label;
        }

        private void SetNoValidResult()
        {
            var flavour_label = PlsnModelData.Label ?? "";
            var none = Catalog.GetString("n/a");
            var display_none = $"{HTML_BOLD_DTART_TAG}{none}{HTML_BOLD_END_TAG}";
            DisplayResult = $"{flavour_label}{SPACER}{none}";
            HtmlDispayResult = $"{flavour_label}{SPACER}{display_none}";
        }

        private void SetValidResult()
        {
            var flavour_label = PlsnModelData.Label ?? "";
            var content = GetDispayResultInPercent() ?? "";
            var display_content = $"{HTML_BOLD_DTART_TAG}{content}{HTML_BOLD_END_TAG}";
            var standard_deviation = GetPlusMinusDeviationInPercent() ?? "";
            // Example: label L, content 12.34, StandardError 0.5, two sigma and format "0.0" give
            // L, two en spaces, then "12.3% ±" and "1.0%". Only the content is wrapped in bold
            // tags in the HTML variant.
            DisplayResult = $"{flavour_label}{SPACER}{content} {standard_deviation}";
            HtmlDispayResult = $"{flavour_label}{SPACER}{display_content} {standard_deviation}";
        }

        private string GetStandardDeviationInPercent()
        {
            var sd = PlsnSingleResult.StandardError.ToString(PlsnSep.OutputFormat);

            return string.Format(Catalog.GetString("(Standard deviation/SD {0})%)"), sd);
        }

        private string GetDispayResultInPercent()
        {
            // ToString with a custom format uses the current culture, so the decimal separator can
            // differ between machines.
            return PlsnSingleResult.ContentInPercent.ToString(PlsnSep.OutputFormat) + "%";
        }

        private string GetUpperResultInPercent()
        {
            var upper = PlsnSingleResult.StandardError;
            upper *= PlsnSep.NumberOfSigma;
            upper = PlsnSingleResult.ContentInPercent + upper;
            if (upper > PlsnModelData.UpperLimit)
            {
                upper = PlsnModelData.UpperLimit;
            }
            
            return upper.ToString(PlsnSep.OutputFormat);
        }

        private string GetLowerResultInPercent()
        {
            var lower = PlsnSingleResult.StandardError;
            lower *= PlsnSep.NumberOfSigma;
            lower = PlsnSingleResult.ContentInPercent - lower;
            if (lower < PlsnModelData.LowerLimit)
            {
                lower = PlsnModelData.LowerLimit;
            }
            return lower.ToString(PlsnSep.OutputFormat);
        }

        private string GetPlusMinusDeviationInPercent()
        {
            var lower = PlsnSingleResult.StandardError;
            lower *= PlsnSep.NumberOfSigma;
            // The band is StandardError times NumberOfSigma, formatted with OutputFormat and
            // prefixed by ± and a narrow no-break space.
            return "±\u202F" + lower.ToString(PlsnSep.OutputFormat) + "%";
        }

        #endregion Public Methods

        #region Properties

        public PlsnModelData PlsnModelData { get; set; }

        public PlsnSingleResult PlsnSingleResult { get; set; }

        public PlsnSep PlsnSep { get; set; }

        public bool HasValidResult { get; set; }

        /// <summary>
        /// Holds the readble result.
        /// </summary>
        public string DisplayResult { get; private set; } = string.Empty;

        public string HtmlDispayResult { get; private set; } = string.Empty;

        #endregion Properties
    }
}
