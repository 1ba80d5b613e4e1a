/*
 * Loads the view's XAML, then looks up seven named controls in its name scope and stores them in
 * fields for other code to use.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

#pragma warning disable CA1303

namespace Obrinex.ApoIdent.Views
{
    public class ResultView : UserControl
    {
        internal Button NirResultButton;
        internal Button NirRatingButton;
        internal TextBlock RemarkLabel;
        internal TextBox RemarkTextBox;
        internal Button AdditionalTestButton;
        internal TextBlock AdditionalTestTextBlock;
        internal Button AdditionalTestRecommendationButton;

        public ResultView()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Passing false skips loading and only does the lookups. A missing name scope or control
        /// name leaves that field null, despite these attributes.
        /// </summary>
        [MemberNotNull(nameof(NirResultButton))]
        [MemberNotNull(nameof(NirRatingButton))]
        [MemberNotNull(nameof(RemarkLabel))]
        [MemberNotNull(nameof(RemarkTextBox))]
        [MemberNotNull(nameof(AdditionalTestButton))]
        [MemberNotNull(nameof(AdditionalTestTextBlock))]
        [MemberNotNull(nameof(AdditionalTestRecommendationButton))]
        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }

            var nameScope = this.FindNameScope();

            NirResultButton = nameScope?.Find<Button>("NirResultButton")!;
            NirRatingButton = nameScope?.Find<Button>("NirRatingButton")!;
            RemarkLabel = nameScope?.Find<TextBlock>("RemarkLabel")!;
            RemarkTextBox = nameScope?.Find<TextBox>("RemarkTextBox")!;
            AdditionalTestButton = nameScope?.Find<Button>("AdditionalTestButton")!;
            AdditionalTestTextBlock = nameScope?.Find<TextBlock>("AdditionalTestTextBlock")!;
            AdditionalTestRecommendationButton = nameScope?.Find<Button>("AdditionalTestRecommendationButton")!;
        }
    }
}
