/*
 * Runs a set of four coloured status dots, each standing for one BAKMarkingState flag. ToggleDot
 * edits the state when a dot is clicked. Every change to CurrenBAKState is passed to the
 * AppControl through SetBakMarking and then shown on the dots' IsActive values. NONCONFORMANT is
 * kept apart from the other flags.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCore;
using System;
using System.Collections.ObjectModel;

using Unix = Obrinex.Unix;

namespace Obrinex.ApoIdent.Controls
{
    public partial class BAKDesignationControlViewModel : ObservableObject
    {
        [ObservableProperty]
        ObservableCollection<StatusEntry> dots;

        [ObservableProperty]
        BAKMarkingState currenBAKState;

        [ObservableProperty]
        bool isBAKEnable;
        [ObservableProperty]
        bool isBAKVisible;

        readonly AppControl control;
        bool isInit = false;

        /// <summary>
        /// A dot is active exactly when its flag is set in the current state.
        /// </summary>
        void UpdateActiveDots ()
        {
            foreach (var dot in Dots)
                dot.IsActive = CurrenBAKState.HasFlag (dot.Type);
        }

        public BAKDesignationControlViewModel (AppControl control)
        {
            this.control = control;
            this.Dots = new ObservableCollection<StatusEntry>
            {
                new StatusEntry {
                    Color = Brushes.Gold, Type = BAKMarkingState.ACCEPTABLE_AGE_BY_IMPORT,
                    ToolTipText = Unix.Catalog.GetString("Protective gloves")
                },
                new StatusEntry {
                    Color = Brushes.Blue, Type = BAKMarkingState.ACCEPTABLE_AGE_USER,
                    ToolTipText = Unix.Catalog.GetString("Protective goggles")
                },
                new StatusEntry {
                    Color = Brushes.Orange, Type = BAKMarkingState.IRREGULARITY,
                    ToolTipText = Unix.Catalog.GetString("Breathing protection") },
                new StatusEntry {
                    Color = Brushes.Red, Type = BAKMarkingState.NONCONFORMANT,
                    ToolTipText = Unix.Catalog.GetString("Protective gloves\nProtective goggles\nBreathing protection")
                }
            };
        }

        [RelayCommand]
        void ToggleDot (StatusEntry dot)
        {
            switch (dot.Type)
            {
                // Clicking the NONCONFORMANT dot switches between NONCONFORMANT alone and NONE,
                // dropping any other flags. For example, IRREGULARITY becomes NONCONFORMANT, and a
                // second click gives NONE.
                case BAKMarkingState.NONCONFORMANT:
                    this.CurrenBAKState = (this.CurrenBAKState & BAKMarkingState.NONCONFORMANT) == BAKMarkingState.NONCONFORMANT ?
                        BAKMarkingState.NONE :
                        BAKMarkingState.NONCONFORMANT;
                    break;
                default:
                    // Other flags cannot be combined with NONCONFORMANT, so it is cleared first.
                    // This assignment raises its own change notification, so SetBakMarking gets
                    // NONE before the final value.
                    if ((this.CurrenBAKState & BAKMarkingState.NONCONFORMANT) == BAKMarkingState.NONCONFORMANT)
                    {
                        this.CurrenBAKState = BAKMarkingState.NONE;
                    }

                    // Only this dot's flag changes. For example, ACCEPTABLE_AGE_USER plus
                    // IRREGULARITY, with the IRREGULARITY dot clicked, leaves ACCEPTABLE_AGE_USER.
                    if ((this.CurrenBAKState & dot.Type) == dot.Type)
                    {
                        this.CurrenBAKState &= ~dot.Type;
                    }
                    else
                    {
                        this.CurrenBAKState |= dot.Type;
                    }
                    break;
            }

            // Clearing isInit lets later state changes refresh the dots in the change handler.
            isInit = false; 
            UpdateActiveDots();
        }

        partial void OnCurrenBAKStateChanged (BAKMarkingState oldValue, BAKMarkingState newValue)
        {
            // The new value reaches AppControl before the isInit check, so it is passed on even
            // while the dot refresh is skipped.
            control.SetBakMarking (newValue);
            if (isInit)
                return;

            UpdateActiveDots();
        }
    }
}
