/*
 * Code-behind for an Avalonia user control whose constructor builds its XAML-defined content.
 */
using System.CodeDom.Compiler;
using Avalonia.Controls;
using Avalonia.Input;

namespace Obrinex.ApoIdent.Views;

public partial class InfoView : UserControl
{
    #region constructor

    public InfoView()
    {
        // Without this call the control would show none of its markup.
        InitializeComponent();
    }

    #endregion
}
