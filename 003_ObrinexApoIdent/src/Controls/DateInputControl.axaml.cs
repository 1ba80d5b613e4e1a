/*
 * Keeps a typed text date and a nullable date value in step. Text changes are parsed as
 * day.month.year or day/month/year in German culture and written to SelectedDate. SelectedDate
 * changes are formatted back into DateText. Two guard flags stop each handler from reacting to the
 * change the other one has just made. Pressing Enter instead runs the text through
 * FlexibleDateStringConverter, and HasError drives the :error pseudo-class for styling.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using System;
using System.Globalization;
using Obrinex.ApoIdent.Converter;

namespace Obrinex.ApoIdent.Controls
{
    public partial class DateInputControl : UserControl
    {
        public static readonly StyledProperty<bool> HasErrorProperty =
            AvaloniaProperty.Register<DateInputControl, bool>(nameof(HasError));

        public bool HasError
        {
            get => GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }
       public static readonly StyledProperty<DateTimeOffset?> SelectedDateProperty =
            AvaloniaProperty.Register<DateInputControl, DateTimeOffset?>(nameof(SelectedDate));

        public DateTimeOffset? SelectedDate
        {
            get => GetValue(SelectedDateProperty);
            set => SetValue(SelectedDateProperty, value);
        }

        public static readonly StyledProperty<string> DateTextProperty =
            AvaloniaProperty.Register<DateInputControl, string>(nameof(DateText));

        public string DateText
        {
            get => GetValue(DateTextProperty);
            set => SetValue(DateTextProperty, value);
        }

        /// <summary>
        /// Set while OnDateTextChanged writes SelectedDate, so OnSelectedDateChanged does not
        /// reformat the text the user is typing.
        /// </summary>
        private bool _updatingFromText;
        /// <summary>
        /// Set while OnSelectedDateChanged writes DateText, so OnDateTextChanged does not parse its
        /// own output again.
        /// </summary>
        private bool _updatingFromDate;

        public DateInputControl()
        {
            InitializeComponent();

            InputBox.KeyDown += InputBoxOnKeyDown;
            
            this.GetObservable(DateTextProperty).Subscribe(OnDateTextChanged);
            this.GetObservable(SelectedDateProperty).Subscribe(OnSelectedDateChanged);

            this.GetObservable(HasErrorProperty)
                .Subscribe(v => PseudoClasses.Set(":error", v));
        }

        public DateTime CurrentDate { get; set; }

        private void InputBoxOnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Console.WriteLine("Enter im UserControl gedrückt!");
                var converter = new FlexibleDateStringConverter();
                var result = converter.Convert(DateText, typeof(string),null, CultureInfo.CurrentUICulture);
                // Any other result, including a failed conversion, leaves SelectedDate unchanged.
                if (result is DateTime date)
                {
                    SelectedDate = date;
                }
            }
        }

        private void OnDateTextChanged(string text)
        {
            if (_updatingFromDate)
                return;

            // Empty or whitespace text clears the date.
            if (string.IsNullOrWhiteSpace(text))
            {
                _updatingFromText = true;
                SelectedDate = null;
                _updatingFromText = false;
                return;
            }

            string[] formats =
            {
                "dd.MM.yyyy",
                "dd'/'MM'/'yyyy"
            };

            // Example: "05/03/2024" matches the second format and yields 5 March 2024. "5.3.2024"
            // matches neither format, because dd and MM need two digits, so the date is cleared.
            if (DateTime.TryParseExact(
                text,
                formats,
                CultureInfo.GetCultureInfo("de-DE"),
                DateTimeStyles.None,
                out var date))
            {
                _updatingFromText = true;
                SelectedDate = date;
                _updatingFromText = false;
            }
            else
            {
                // Text that cannot be parsed clears the date rather than keeping the last valid
                // one.
                _updatingFromText = true;
                SelectedDate = null;
                _updatingFromText = false;
            }
        }

        private void OnSelectedDateChanged(DateTimeOffset? date)
        {
            if (_updatingFromText)
                return;

            _updatingFromDate = true;
            // A null date produces an empty string. Otherwise the date is formatted with the
            // current culture.
            DateText = date?.ToString("dd.MM.yyyy") ?? string.Empty;
            _updatingFromDate = false;
        }
    }
}
