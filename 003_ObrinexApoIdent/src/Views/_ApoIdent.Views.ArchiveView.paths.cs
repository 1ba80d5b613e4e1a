/*
 * Creates a TextBlock for a template and binds its Text to one property through a compiled binding
 * path.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;

namespace Obrinex.ApoIdent.Views {
    partial class ArchiveView {
        private static Control BuildTextTemplate(IServiceProvider provider) {
            var textBlock = new TextBlock();
            // The property accessor is built for INotifyPropertyChanged, so the shown text follows
            // change notifications from the bound object.
            var binding = new CompiledBindingExtension(
                new CompiledBindingPathBuilder(1)
                    .Property(CompiledAvaloniaXaml.XamlIlHelpers.baw(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
            textBlock.Bind(TextBlock.TextProperty, binding);
            return textBlock;
        }
    }
}
