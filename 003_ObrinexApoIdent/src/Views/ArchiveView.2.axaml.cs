using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Styling;

using CommunityToolkit.Mvvm.Messaging;

using Obrinex.ApoIdent.ViewModels;
using Obrinex.ApoIdent.Services;


namespace Obrinex.ApoIdent.Views;

/// <summary>
/// Representation of the view for the query of archived spectra and their saved identification results.
/// </summary>
public partial class ArchiveView : UserControl
{
	/// <summary>
	/// Initializes the view and binds it to its view model.
	/// </summary>
	public ArchiveView()
	{
		// Builds the controls declared in the markup; this must run before anything that touches
		// named elements or the bindings in the tree.
		AvaloniaXamlLoader.Load(this);
		
		// Each view creates its own view model, so no archive search state is shared between
		// instances.
		DataContext = new ArchiveViewModel();
	}
}
