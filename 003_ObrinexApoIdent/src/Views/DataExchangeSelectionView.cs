/*
 * Code-behind for an Avalonia user control that loads its layout and turns a double-tap on a data
 * grid row into accepting the selection. The accept step goes to the view model held in
 * DataContext, so the control keeps no selection state of its own.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Converters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using Avalonia.Svg.Skia;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;

namespace Obrinex.ApoIdent.Views
{
    /// Data exchange selection dialog: select a substance.
    public partial class DataExchangeSelectionView : UserControl
    {
        public DataExchangeSelectionView()
        {
            // Builds the control tree from the markup, so it has to run before any control is
            // used.
            InitializeComponent();
        }

        protected override void OnDataContextChanged(EventArgs event_args)
        {
            base.OnDataContextChanged(event_args);
        }

        private void DataGrid_OnDoubleTapped(object sender, TappedEventArgs event_args)
        {
            // Only a tap whose source sits inside a DataGridRow counts, so double-tapping a header
            // or empty grid space accepts nothing.
            if (event_args.Source is Visual visual
                && visual.FindAncestorOfType<DataGridRow>() is not null)
            {
                (DataContext as ViewModels.DataExchangeSelectionViewModel).AcceptSelection();
            }
        }
    }
}
