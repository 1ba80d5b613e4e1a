/*
 * Code-behind that runs a menu item's view-model command on click, and minimizes or toggles
 * maximize on the hosting Window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Obrinex.ApoIdent.Controls;
using Obrinex.ApoIdent.ViewModels;

namespace Obrinex.ApoIdent.Views
{
    public partial class MainMenuView : UserControl
    {
        public MainMenuView()
        {
            InitializeComponent();
        }

        private void CannabisItem_Click(object sender, RoutedEventArgs e)
        {
            // Ignores clicks unless the sender is a MenuItem bound to a MenuItemViewModel; the
            // command gets a null parameter.
            if (sender is MenuItem menuItem && menuItem.DataContext is MenuItemViewModel viewModel)
            {
                viewModel.Command.Execute(null);
            }
        }

        Window GetHostWindow()
        {
            // Gives null when the control is detached or its root is not a Window; the handlers
            // then do nothing.
            return this.VisualRoot as Window;
        }

        private void Min_Click(object? sender, RoutedEventArgs e)
        {
            var w = GetHostWindow();
            if (w is null) return;
            w.WindowState = WindowState.Minimized;
        }
        private void Max_Click(object? sender, RoutedEventArgs e)
        {
            var w = GetHostWindow();
            if (w is null) return;
            // Any state other than Maximized, including Minimized, becomes Maximized.
            w.WindowState = (w.WindowState == WindowState.Maximized)
                ? WindowState.Normal
                : WindowState.Maximized;
        }
    }
}
