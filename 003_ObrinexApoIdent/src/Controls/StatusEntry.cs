/*
 * Holds the observable state of one status dot: an active flag, a brush, a marking state, a
 * tooltip and a size. Whether IsActive is toggled by the generated command or set directly, Size
 * stays at 15 when active and 10 otherwise.
 */
using System;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Obrinex.AnalysisModule.Identification;

namespace Obrinex.ApoIdent.Controls
{
    public partial class StatusEntry : ObservableValidator
    {
        [ObservableProperty]
        public partial bool IsActive { get; set; }

        [ObservableProperty]
        public partial IBrush Color { get; set; }

        [ObservableProperty]
        public partial BAKMarkingState Type { get; set; }

        [ObservableProperty]
        public partial string ToolTipText { get; set; }

        /// <summary>
        /// Starts at 10, the inactive size.
        /// </summary>
        [ObservableProperty]
        public partial int Size { get; set; } = 10;

        /// <summary>
        /// The toolkit generates ActivateDotCommand from this method. Each call flips IsActive.
        /// </summary>
        [RelayCommand]
        private void ActivateDot()
        {
            if (IsActive)
            {
                this.IsActive = false;
                this.Size = 10;
            }
            else
            {
                this.IsActive = true;
                this.Size = 15;
            }
        }

        /// <summary>
        /// Runs on every IsActive change, so direct assignments also resize the dot.
        /// </summary>
        partial void OnIsActiveChanged(bool oldValue, bool newValue) => this.Size = newValue ? 15 : 10; 
    }
}
