/*
 * An Avalonia user control whose layout comes entirely from its XAML markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using System.Diagnostics.CodeAnalysis;

namespace Obrinex.ApoIdent.Views;

public partial class PcaResultListView : UserControl
{
    public PcaResultListView()
    {
        // Loads the XAML content; without this call the control would show nothing.
        InitializeComponent();
    }
}
