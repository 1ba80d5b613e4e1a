namespace Obrinex.ApoIdent.Models
{
    #region using

    using ApoIdentCore;

    using CommunityToolkit.Mvvm.ComponentModel;

    #endregion using

    /// <summary>
    /// Implementation of sample record containing quantitation data for spectroscopy.
    /// </summary>
    public partial class QuantifierSample : Sample
    {
        #region constructors and destructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="control">Application controller.</param>
        public QuantifierSample(AppControl control)
            : base(control)
        {
        }

        #endregion constructors and destructor

        #region observable properties

        /// <summary>
        /// Sample variety.
        /// </summary>
        [ObservableProperty]
        private string variety;

        /// <summary>
        /// Sample variety error.
        /// </summary>
        [ObservableProperty]
        private bool    varietyHasError;

        /// <summary>
        /// THC (Tetrahydrocannabinol) content in %.
        /// </summary>
        [ObservableProperty]
        private string thc;

        /// <summary>
        /// THC (Tetrahydrocannabinol) content error.
        /// </summary>
        [ObservableProperty]
        private bool    thcHasError;

        /// <summary>
        /// CBD (Cannabidiol) content in %.
        /// </summary>
        [ObservableProperty]
        private string cbd;

        /// <summary>
        /// CBD (Cannabidiol) content error.
        /// </summary>
        [ObservableProperty]
        private bool    cbdHasError;

        /// <summary>
        /// CBD (Cannabidiol) input is out of range error.
        /// </summary>
        [ObservableProperty]
        private bool    cbdErrorMessage;

        /// <summary>
        /// THC (Tetrahydrocannabinol) input is out of range error.
        /// </summary>
        [ObservableProperty]
        private bool    thcErrorMessage;

        #endregion observable properties

        #region event handler

        /// <summary>
        /// Called when <see cref="Variety"/> property changes.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        partial void OnVarietyChanged(string? oldValue, string? newValue)
        {
            // CommunityToolkit.Mvvm calls this only after the value has actually changed, so
            // assigning the same text again does not report it. Null is passed on as an empty
            // string, so the controller always receives a non-null value.
            control.SetVariety(newValue ?? string.Empty);
        }

        /// <summary>
        /// Called when <see cref="Thc"/> property changes.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        partial void OnThcChanged(string? oldValue, string? newValue)
        {
            // The raw text is passed on unparsed; it may be empty or not numeric. Checking the
            // content and setting the error flags is left to the controller.
            control.SetTHC(newValue ?? string.Empty);
        }

        /// <summary>
        /// Called when <see cref="Cbd"/> property changes.
        /// </summary>
        /// <param name="oldValue">Old value.</param>
        /// <param name="newValue">New value.</param>
        partial void OnCbdChanged(string? oldValue, string? newValue)
        {
            // This mirrors the THC handler: null becomes an empty string, and the controller
            // decides whether the text is valid. The change handler runs after the backing field
            // is updated, so the new value is already stored on this sample when the controller is
            // called.
            control.SetCBD(newValue ?? string.Empty);
        }

        #endregion event handler
    }
}
