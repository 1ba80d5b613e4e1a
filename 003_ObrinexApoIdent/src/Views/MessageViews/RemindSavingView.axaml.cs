/*
 * An Avalonia user control whose code-behind only loads its markup-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Obrinex.ApoIdent.Views.MessageViews;


public partial class RemindSavingView : UserControl {
  /// <summary>
  /// InitializeComponent must run here so the markup's controls exist.
  /// </summary>
  public RemindSavingView()
    => InitializeComponent();

}
