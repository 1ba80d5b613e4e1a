/*
 * Avalonia user control whose constructor only loads its companion markup layout.
 */
using Avalonia.Controls;

namespace Obrinex.ApoIdent.Views;


public partial class MeasuringView : UserControl
{
  public MeasuringView()
  {
    InitializeComponent();
  }
}
