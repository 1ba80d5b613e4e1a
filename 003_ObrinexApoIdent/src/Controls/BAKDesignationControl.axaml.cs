/*
 * Wraps the BAK marking indicator as an Avalonia user control whose CurrentBAKState styled
 * property lets markup bind the current BAKMarkingState.
 */
using Avalonia;
using Avalonia.Controls;
using Obrinex.AnalysisModule.Identification;

namespace Obrinex.ApoIdent.Controls
{
    public partial class BAKDesignationControl : UserControl
    {
        public BAKDesignationControl ()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The property is registered without a default value, so it starts at the enum's default.
        /// </summary>
        public static readonly StyledProperty<BAKMarkingState> CurrentBAKStateProperty =
            AvaloniaProperty.Register<BAKDesignationControl, BAKMarkingState> (
                nameof (CurrentBAKState));

        public BAKMarkingState CurrentBAKState
        {
            get => GetValue (CurrentBAKStateProperty);
            set => SetValue (CurrentBAKStateProperty, value);
        }
    }
}
