

/*
 * Code-behind for a user control; its layout comes from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

using CommunityToolkit.Mvvm.Input;


namespace Obrinex.ApoIdent.Views.MessageViews;


/// <image url="$(ProjectDir)/doc/Images/MessageView.png" scale="0.8"/>
public partial class MessageView : UserControl
{
   public MessageView()
   {
      // Builds the XAML-defined content for this control.
      InitializeComponent();
   }
}
