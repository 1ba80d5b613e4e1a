/*
 * Defines menu view models: an abstract entry base with a protected constructor, a separator
 * derived from it, and a standalone item holding a header, command and visibility flag.
 */
using CommunityToolkit.Mvvm.Input;

namespace Obrinex.ApoIdent.ViewModels;

public abstract class MenuEntryViewModel
{
	protected MenuEntryViewModel() { }
}

public sealed class MenuItemViewModel
{
	public required string Header { get; init; }
	public required IRelayCommand Command { get; init; }

	public bool IsVisible { get; set; } = true;
}

public sealed class MenuSeparatorVm : MenuEntryViewModel
{
	public MenuSeparatorVm() { }
}
