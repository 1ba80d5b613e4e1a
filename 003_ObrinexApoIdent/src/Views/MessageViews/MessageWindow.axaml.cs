/*
 * Code-behind for a window built from XAML, with an OK handler that closes it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Obrinex.ApoIdent.Views.MessageViews;


/// <image url="$(ProjectDir)/../Doc/Images/MessageWindow.png" scale="0.8"/>
public partial class MessageWindow : Window
{
   public MessageWindow()
   {
      InitializeComponent();
   }


   void OnOkClick(object sender, RoutedEventArgs e)
   {
      // Closes without passing a result value.
      Close();
   }
}
