/*
 * Backs an Avalonia user control whose constructor builds its layout through the generated
 * InitializeComponent call.
 */
using Avalonia.Controls;

namespace Obrinex.ApoIdent.Views.MessageViews;

/// <summary>
/// DontShowAgainInfoView.axaml.cs
/// </summary>
public partial class DontShowAgainInfoView : UserControl
{
    public DontShowAgainInfoView()
    {
        this.InitializeComponent();
    }
}
