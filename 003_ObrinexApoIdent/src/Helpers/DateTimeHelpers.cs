/*
 * Formats date text while the user types. FormatDateInput keeps the digits and inserts the
 * culture's date separator, and OnTextChanged applies that to a TextBox and moves the caret by the
 * change in length.
 */
using System;
using System.Globalization;
using System.Linq;
using Obrinex.ApoIdent.Helpers;

namespace Obrinex.ApoIdent.Helpers
{
    using Avalonia.Controls;
    using System.Globalization;
    using System.Linq;
    using System.Reactive.Linq;

    public class DateTimeHelpers
    {
        public static string FormatDateInput(string? input, CultureInfo? culture = null)
        {
            if (culture == null)
                culture = CultureInfo.CurrentCulture;

            var separator = culture.DateTimeFormat.DateSeparator;

            if (string.IsNullOrEmpty(input))
                return input;

            // Without this check, typing "12." would be reformatted straight back to "12", because
            // two digits get no separator.
            if (input.EndsWith(separator, StringComparison.CurrentCulture))
                return input; // still typing, don't mess with it

            // Remove all non-digits (also when user uses another separator)
            string digits = new string(input.Where(char.IsDigit).ToArray());

            if (digits.Length > 8)
                digits = digits.Substring(0, 8);

            string result;
            // With "." as the separator, 123 gives 12.3 and 12032024 gives 12.03.2024. Digits past
            // the eighth were already cut above.
            switch (digits.Length)
            {
                case <= 2:
                    result = digits;
                    break;
                case <= 4:
                    result = $"{digits.Substring(0, 2)}{separator}{digits.Substring(2)}";
                    break;
                default:
                    result = $"{digits.Substring(0, 2)}{separator}{digits.Substring(2, 2)}{separator}{digits.Substring(4)}";
                    break;
            }

            return result;
        }

        public static void OnTextChanged(TextBox text_box)
        {
            var text = text_box.Text ?? string.Empty;
            var new_text = FormatDateInput(text);

            if (new_text != text)
            {
                var caret = text_box.CaretIndex;

                // Update Text & caret
                text_box.Text = new_text;
                // The caret shifts by the length change and is clamped to the new length. For
                // example, 1203 with the caret at 4 becomes 12.03 with the caret at 5.
                text_box.CaretIndex = Math.Min(new_text.Length, caret + (new_text.Length - text.Length));
            }
        }
    }
}
