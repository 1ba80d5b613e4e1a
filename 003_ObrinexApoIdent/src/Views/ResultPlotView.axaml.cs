using Avalonia.Controls;

namespace Obrinex.ApoIdent.Views
{
    /// <summary>
    /// UserControl for displaying the result plots of spectra.
    /// </summary>
    public partial class ResultPlotView : UserControl
    {
        #region Construction

        /// <summary>
        /// Loads the compiled XAML layout; controls bind to ResultPlotViewModel, so the DataContext
        /// must be that type.
        /// </summary>
        public ResultPlotView() => InitializeComponent();

        #endregion // Construction
    } // class ResultPlotView
} // namespace Obrinex.ApoIdent.Views
