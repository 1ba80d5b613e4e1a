/*
 * Avalonia user control whose constructor only loads its markup-defined layout through
 * InitializeComponent.
 */
using Avalonia;
using Avalonia.Controls;

namespace Obrinex.ApoIdent.Views.MessageViews;

public partial class SubstanceClassificationInfoView : UserControl
{
    public SubstanceClassificationInfoView()
    {
        InitializeComponent();
    }
}
