/*
 * Implements a date input field driven by a form descriptor. It keeps the typed text as the entry
 * and stores a parsed DateTime alongside it. CheckEntry sets DateTimeValue on each check and falls
 * back to DateTime.MinValue whenever the text is empty or fails validation.
 */
using System;
using System.Globalization;
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    public class GenericDateField : GenericFieldBase<string>
    {
        public GenericDateField(Field descriptor) : base(descriptor)
        {
            Init();
        }

        public override void SetDefaultValue()
        {
            Entry = Descriptor.DefaultValue ?? string.Empty;
            DateTimeValue = DateTime.MinValue;
        }

        /// <summary>
        /// Hidden fields always pass. Empty or whitespace text passes only when the descriptor is
        /// not Required. Text shorter than FieldLength (10) fails before any parsing, so
        /// "1.2.2024", with 8 characters, is rejected even though it would parse. Longer text is
        /// parsed with the current UI culture.
        /// </summary>
        protected override bool CheckEntry()
        {
            if (!IsVisible)
                return true;

            if (string.IsNullOrEmpty((entry ?? string.Empty).Trim()))
            {
                DateTimeValue = DateTime.MinValue;
                return !Descriptor.Required;
            }

            if (entry.Length < FieldLength)
            {
                DateTimeValue = DateTime.MinValue;
                return false;
            }

            if (DateTime.TryParse(entry, CultureInfo.CurrentUICulture, out var value))
            {
                DateTimeValue = value;
                return true;
            }

            DateTimeValue = DateTime.MinValue;
            return false;
        }

        protected override bool Compare(string value1, string value2)
        {
            return value1 == value2;
        }

        public override string GetEntryValue()
        {
            return entry;
        }

        public override string GetEntryValueAsString()
        {
            return entry ?? string.Empty;
        }

        public DateTime DateTimeValue { get; private set; }

        /// <summary>
        /// Always names the current UI culture's short date pattern, whatever the reason the check
        /// failed.
        /// </summary>
        public override string ErrorMessage
        {
            get
            {
                return string.Format(Catalog.GetString("This field is a mandatory field and must have the following format: {0}."),
                    CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern);
            }
        }

        public override int FieldLength
        {
            get
            {
                return 10;
            }
        }
    }
}
