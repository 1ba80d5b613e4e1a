/*
 * Plain data holder pairing a substance's display name with its Latin name for the classification
 * dialog.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdentCore;

namespace Obrinex.ApoIdent.ViewModels.MessageViewModels;

public class SubstanceDetails
{
    public string Name { get; set; }
    public string LatinName { get; set; }
}
