/*
 * Avalonia user control that loads its XAML layout when constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Obrinex.ApoIdent.Views.MessageViews;
public class AdditionalTestRecommendationView : UserControl
{
    public AdditionalTestRecommendationView() => InitializeComponent();
    #region Methods
    #region InitializeComponent
    /// <summary>
    /// Passing false skips loading, leaving the control empty.
    /// </summary>
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
    #endregion
    #endregion
}
