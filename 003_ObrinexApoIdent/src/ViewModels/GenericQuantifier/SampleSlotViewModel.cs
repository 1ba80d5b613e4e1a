using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.GuiExtensions;

namespace Obrinex.ApoIdent.ViewModels.GenericQuantifier;

/// <summary>
/// A single cell in a <see cref="SampleRowViewModel"/>.
/// </summary>
public sealed class SampleSlotViewModel
{
    public string Label                { get; }

    /// <summary>
    /// Field VM, or null when the slot is empty.
    /// </summary>
    public object Field                { get; }

    /// <summary>
    /// Lets the view decide between a field template and blank space without testing Field for
    /// null.
    /// </summary>
    public bool   HasField             { get; }
    /// <summary>
    /// Slots sharing this group name get equal label widths across rows.
    /// </summary>
    public string LabelSharedSizeGroup { get; }

    public SampleSlotViewModel(string label, object field, string labelSharedSizeGroup)
    {
        Label                = label ?? string.Empty;
        Field                = field;
        // Computed once; Field cannot change afterwards.
        HasField             = field != null;
        LabelSharedSizeGroup = labelSharedSizeGroup ?? string.Empty;
    }

    /// <summary>Constructs an empty, no-content slot with the given label-group binding.</summary>
    public static SampleSlotViewModel Empty(string labelSharedSizeGroup)
        => new SampleSlotViewModel(string.Empty, null, labelSharedSizeGroup);
}
