using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Obrinex.ApoIdent.Views;


public class PharmacyView : UserControl
{
    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="PharmacyView"/> class.
    /// </summary>
    public PharmacyView()
    {
        InitializeComponent();
    }


    /// <inheritdoc/>
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
            AvaloniaXamlLoader.Load(this);

        // "OperatorAutoCompleteBox"
        var element = this.FindNameScope();
        this.OperatorAutoCompleteBox = element is null ? null : element.Find<AutoCompleteBox>("OperatorAutoCompleteBox");
    }


    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.12.0")]
    internal AutoCompleteBox OperatorAutoCompleteBox;

    #endregion
}
