using Avalonia.Controls;


namespace Obrinex.ApoIdent.Views;


/// <summary>
/// Avalonia view for the report section of a substance identification test tab
/// </summary>

public partial class TestReportSectionView : UserControl
{
    /// <summary>
    /// This constructor initializes the Avalonia UI this.InitializeComponent
    /// </summary>

    public TestReportSectionView()
    {
        // Loads the compiled XAML markup; named controls and bindings exist only after this call.
        this.InitializeComponent();
    }
}
