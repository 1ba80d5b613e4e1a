/*
 * Code-behind that builds a user control from its markup.
 */
namespace Obrinex.ApoIdent.Views.MessageViews;

using Avalonia.Controls;


////////////
// CLASSES

public partial class SplashScreenView : UserControl
{
  //////////
  // INITS

  public SplashScreenView()
  {
    // Without this call the markup-defined content is never loaded.
    this.InitializeComponent();
  }
}
