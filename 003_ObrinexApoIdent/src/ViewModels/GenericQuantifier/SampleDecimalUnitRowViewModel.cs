/*
 * Decimal entry row with a unit picker. The number syncs through the base class into the field's
 * Entry, and the unit options come from the descriptor's Unit choices.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentCore.SectionManager.Specimen.Generic;
using Obrinex.GuiExtensions;
using System.Collections.Generic;
using System.Linq;

namespace Obrinex.ApoIdent.ViewModels.GenericQuantifier;

public sealed partial class SampleDecimalUnitRowViewModel : SampleRowFieldBase
{
    [ObservableProperty]
    private SampleChoiceViewModel selectedUnit;

    [ObservableProperty]
    private bool unitHasError;

    public IReadOnlyList<SampleChoiceViewModel> UnitChoices { get; }

    public SampleDecimalUnitRowViewModel(GenericDecimalField field) : base(field)
    {
        var unit = field.Descriptor.Unit;
        // A null Unit or null Choices gives an empty list instead of failing.
        var raw = unit?.Choices ?? new List<GuiExtensions.GuiDescrptions.Choice>();
        UnitChoices = raw.Select(c => new SampleChoiceViewModel(c)).ToList();

        var defaultValue = unit?.DefaultValue ?? string.Empty;
        // Picks the choice whose Value equals the descriptor's DefaultValue, otherwise the first
        // choice. For example, with choices mg and g and default g, g is selected. With no
        // choices, SelectedUnit stays null.
        SelectedUnit = UnitChoices.FirstOrDefault(c => c.Value == defaultValue)
                       ?? UnitChoices.FirstOrDefault();
    }

    protected override void WriteBack(string newValue)
        => ((GenericDecimalField)field).Entry = newValue;
}
