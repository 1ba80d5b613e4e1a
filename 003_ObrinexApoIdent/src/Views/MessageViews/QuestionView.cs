/*
 * Avalonia user control whose constructor loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace Obrinex.ApoIdent.Views.MessageViews
{
    public partial class QuestionView : UserControl
    {
        public QuestionView()
        {
            InitializeComponent();
        }
    }
}
