/*
 * Wraps one selectable option as an immutable value plus display label. A null value becomes
 * empty, and a missing label falls back to the value. Otherwise the label is localised through
 * Unix.Catalog.GetString.
 */
using Obrinex.GuiExtensions;
using System.Text;

namespace Obrinex.ApoIdent.ViewModels.GenericQuantifier;

public sealed class SampleChoiceViewModel
{
    public string Value { get; }
    public string LabelResolved { get; }

    public SampleChoiceViewModel(GuiExtensions.GuiDescrptions.Choice choice)
    {
        Value = choice.Value ?? string.Empty;
        LabelResolved = string.IsNullOrEmpty(choice.Label) ? Value : Unix.Catalog.GetString(choice.Label);
    }

    public SampleChoiceViewModel(string value, string labelResolved)
    {
        Value = value ?? string.Empty;
        LabelResolved = labelResolved ?? string.Empty;
    }
}
