/*
 * Code-behind for the main window; its constructor only builds the window's controls.
 */
using Avalonia.Controls;

namespace Obrinex.ApoIdentStartSettings.Avalonia.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Loads the controls declared in the matching .axaml markup.
        InitializeComponent();
    }
}
