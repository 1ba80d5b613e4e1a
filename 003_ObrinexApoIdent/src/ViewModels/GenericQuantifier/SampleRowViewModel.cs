/*
 * Immutable layout row holding three slot view models and an optional section heading. A null
 * title is stored as empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentCore.SectionManager.Specimen.Generic;
using Obrinex.GuiExtensions;

namespace Obrinex.ApoIdent.ViewModels.GenericQuantifier;

/// <summary>
/// One row of up to three slots.
/// </summary>
public sealed class SampleRowViewModel
{
    public SampleSlotViewModel Slot1 { get; }
    public SampleSlotViewModel Slot2 { get; }
    public SampleSlotViewModel Slot3 { get; }

    public bool   ShowSectionTitle { get; }
    public string SectionTitle     { get; }

    /// <summary>
    /// Slots are stored as passed, with no null checks. Only the title is normalised.
    /// </summary>
    public SampleRowViewModel(
        SampleSlotViewModel slot1,
        SampleSlotViewModel slot2,
        SampleSlotViewModel slot3,
        bool                showSectionTitle,
        string              sectionTitle)
    {
        Slot1            = slot1;
        Slot2            = slot2;
        Slot3            = slot3;
        ShowSectionTitle = showSectionTitle;
        SectionTitle     = sectionTitle ?? string.Empty;
    }
}
