using System.CodeDom.Compiler;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Obrinex.ApoIdent.ViewModels;
using System.ComponentModel.DataAnnotations;
using Avalonia.Data;

namespace Obrinex.ApoIdent.Views;

public partial class PreferencesView : UserControl
{
	public PreferencesView()
	{
		InitializeComponent();
	}

	[GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	public void InitializeComponent(bool loadXaml = true)
	{
		if (loadXaml)
		{
			global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
		}
		global::Avalonia.Controls.INameScope nameScope = global::Avalonia.Controls.NameScopeExtensions.FindNameScope(this);
		UserConfigViewModelDialogOverlay = nameScope?.Find<global::Avalonia.Controls.Grid>("UserConfigViewModelDialogOverlay");
		DialogOverlay = nameScope?.Find<global::Avalonia.Controls.Grid>("DialogOverlay");
	}

	[GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	internal global::Avalonia.Controls.Grid? UserConfigViewModelDialogOverlay;

	[GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
	[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	internal global::Avalonia.Controls.Grid? DialogOverlay;
}
