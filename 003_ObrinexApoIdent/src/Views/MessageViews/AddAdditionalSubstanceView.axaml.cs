using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace Obrinex.ApoIdent.Views.MessageViews;

public class AddAdditionalSubstanceView : UserControl
{
    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal TextBox PrimaryNameEntry;

    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal Grid DialogOverlay;

    public AddAdditionalSubstanceView()
    {
        InitializeComponent();
    }

    protected override async void OnLoaded(RoutedEventArgs event_args)
    {
        base.OnLoaded(event_args);

        // Delay improves the reliability of programmatically focusing the first input field
        await Task.Delay(500);

        await Dispatcher.UIThread.InvokeAsync(() => PrimaryNameEntry.Focus(),
                                              DispatcherPriority.Background);
    }

    [System.CodeDom.Compiler.GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
        }

        var nameScope = this.FindNameScope();
        (this.PrimaryNameEntry, this.DialogOverlay) = 
            ValueTuple.Create(
                nameScope?.Find<global::Avalonia.Controls.TextBox>("PrimaryNameEntry"), 
                nameScope?.Find<global::Avalonia.Controls.Grid>("DialogOverlay"));
    }
}
