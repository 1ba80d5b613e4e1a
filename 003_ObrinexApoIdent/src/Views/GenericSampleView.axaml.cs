/*
 * Reformats date text boxes as the user types and lays out one grid row per section of the bound
 * view model. A bubbling TextChanged handler on the view catches edits from nested text boxes and
 * passes only those bound to a SampleDateRowViewModel to the date helper. A flag stops the
 * helper's own text changes from re-entering that handler. Each data-context change clears and
 * refills SectionsGrid from the new model's sections.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Obrinex.ApoIdent.ViewModels;
using Obrinex.ApoIdent.ViewModels.GenericQuantifier;

namespace Obrinex.ApoIdent.Views
{
    /// <summary>
    /// Interaction logic for GenericSampleView.xaml
    /// </summary>
    public partial class GenericSampleView : UserControl
    {
        /// <summary>
        /// True while the helper rewrites a box's text, so the TextChanged it raises is ignored
        /// instead of recursing.
        /// </summary>
        bool isUpdating;
        GenericSampleViewModel boundViewModel;

        public GenericSampleView()
        {
            InitializeComponent();
            // Bubble routing lets this one handler see text changes from text boxes created inside
            // the section wrappers.
            AddHandler(TextBox.TextChangedEvent, OnDateTextChanged, RoutingStrategies.Bubble);
            DataContextChanged += OnDataContextChanged;
        }

        void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        void OnDateTextChanged(object sender, TextChangedEventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            var box = e.Source as TextBox;
            if (box == null)
            {
                return;
            }

            // Only handle date boxes; other text boxes keep their plain behaviour
            if (box.DataContext is not SampleDateRowViewModel)
            {
                return;
            }

            isUpdating = true;
            Helpers.DateTimeHelpers.OnTextChanged(box);
            isUpdating = false;
        }

        void OnDataContextChanged(object sender, System.EventArgs e)
        {
            boundViewModel = DataContext as GenericSampleViewModel;
            RebuildSectionsGrid();
        }

        void RebuildSectionsGrid()
        {
            var grid = this.FindControl<Grid>("SectionsGrid");
            if (grid == null)
            {
                return;
            }

            // Clearing first drops the previous model's rows, so a null model leaves the grid
            // empty.
            grid.RowDefinitions.Clear();
            grid.Children.Clear();

            if (boundViewModel == null)
            {
                return;
            }

            var sections = boundViewModel.Sections;
            for (int i = 0; i < sections.Count; i++)
            {
                var section = sections[i];

                // The star weight is the section's row count floored at 1, so an empty section
                // still gets space; sections with 3 and 0 rows get heights in the ratio 3:1.
                int estRows = System.Math.Max(1, section.RowCount);
                grid.RowDefinitions.Add(new RowDefinition(estRows, GridUnitType.Star));

                var wrapper = new ContentControl
                {
                    Content = section,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                };
                Grid.SetRow(wrapper, i);
                grid.Children.Add(wrapper);
            }
        }
    }
}
