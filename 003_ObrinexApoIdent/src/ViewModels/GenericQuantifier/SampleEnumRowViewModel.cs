/*
 * Observable state for a dropdown row: the chosen option, an error flag and a tab position.
 * Choices are set once at creation and default to an empty list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.GuiExtensions;
using System.Collections.Generic;

namespace Obrinex.ApoIdent.ViewModels.GenericQuantifier;

public sealed partial class SampleEnumRowViewModel : ObservableObject
{
    [ObservableProperty]
    private bool hasError;

    [ObservableProperty]
    private int tabOrder;

    [ObservableProperty]
    private SampleChoiceViewModel selected;
    
    public IReadOnlyList<SampleChoiceViewModel> Choices { get; init; } = new List<SampleChoiceViewModel>();

}
