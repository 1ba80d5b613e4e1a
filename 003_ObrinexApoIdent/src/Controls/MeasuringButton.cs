using Avalonia;
using Avalonia.Controls;

namespace Obrinex.ApoIdent.Controls
{
    /// <summary>
    /// A Button that carries a MeasurementMode and an IsGenericQuantifier flag so that templates
    /// and bindings can react to the mode it stands for.
    /// </summary>
    public class MeasuringButton : Button
    {
        /// <summary>
        /// Defines the <see cref="MeasurementMode"/> property.
        /// </summary>
        public static readonly StyledProperty<MeasurementMode> MeasurementModeProperty =
            AvaloniaProperty.Register<MeasuringButton, MeasurementMode>(nameof(MeasurementMode), MeasurementMode.Default);

        /// <summary>
        /// Gets or sets the measurement mode.
        /// </summary>
        public MeasurementMode MeasurementMode
        {
            get => GetValue(MeasurementModeProperty);
            set => SetValue(MeasurementModeProperty, value);
        }
     
        /// <summary>
        /// Defines the <see cref="IsGenericQuantifier"/> property.
        /// </summary>
        public static readonly StyledProperty<bool> IsGenericQuantifierProperty =
            AvaloniaProperty.Register<MeasuringButton, bool>(nameof(IsGenericQuantifier));

        /// <summary>
        /// Gets or sets the IsGenericQuantifier bool.
        /// </summary>
        public bool IsGenericQuantifier
        {
            get => GetValue(IsGenericQuantifierProperty);
            set => SetValue(IsGenericQuantifierProperty, value);
        }

    }
}
