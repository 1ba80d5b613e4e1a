/*
 * Gives the view one shared converter instance and two code-built item templates: one shows an
 * item's Name, the other shows the item itself passed through that converter.
 */
using System.Reactive.Disposables;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;

using CommunityToolkit.Mvvm.ComponentModel;

using Obrinex.ApoIdent.Converter;

namespace Obrinex.ApoIdent.Views
{
    public partial class PreferencesView : UserControl
    {
        #region Fields

        private static readonly I18NConverter i18NEnumToString = new I18NConverter();

        #endregion

        #region Constructors

        public PreferencesView()
        {
            // Registered before InitializeComponent so that lookups of this resource key in the
            // markup resolve while it loads.
            Resources["I18NEnumToString"] = i18NEnumToString;
            InitializeComponent();
        }

        #endregion

        #region Templates

        public static FuncDataTemplate<object> NameTemplate =>
            new FuncDataTemplate<object>((_, _) => new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Name")
            });

        /// <summary>
        /// A binding with no path targets the item itself. Each read of the property builds a new
        /// template.
        /// </summary>
        public static FuncDataTemplate<object> EnumTemplate =>
            new FuncDataTemplate<object>((_, _) => new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding { Converter = i18NEnumToString }
            });

        #endregion
    }
}
