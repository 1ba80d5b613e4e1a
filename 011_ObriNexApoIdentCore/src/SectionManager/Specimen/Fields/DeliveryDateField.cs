/*
 * DeliveryDateField is an optional date input. An empty entry is valid. A non-empty entry must be
 * exactly FieldLength characters long and parse as a date in the current UI culture. CheckEntry
 * also stores the parsed date in DateTimeValue, using DateTime.MinValue to mean "no date".
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;
using System;
using System.Globalization;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields
{
    public class DeliveryDateField : InputField<string>
    {
        public DeliveryDateField()
        {
            Init();
        }

        public override void SetDefaultValue()
        {
            Entry = string.Empty;
            // DateTime.MinValue is the "no date" value, both here and in CheckEntry.
            DateTimeValue = DateTime.MinValue;
        }

        protected override bool CheckEntry()
        {
            // Trimming is only used to detect blank input. The length and parse checks below use
            // the raw entry.
            string e = (entry ?? string.Empty).Trim();

            if (string.IsNullOrEmpty(e))
            {
                DateTimeValue = DateTime.MinValue;
                return true;
            }

            // The length must be exactly 10, matching the short date width, so an 8-character
            // entry is rejected before it is parsed.
            if (entry.Length != FieldLength)
            {
                return false;
            }

            // TryParse uses the current UI culture, the same culture whose ShortDatePattern is
            // shown in ErrorMessage.
            if (DateTime.TryParse(entry, CultureInfo.CurrentUICulture, out DateTime dt))
            {
                DateTimeValue = dt;
                return true;
            }
            else
            {
                DateTimeValue = DateTime.MinValue;
                return false;
            }
        }

        protected override bool Compare(string value1, string value2)
        {
            return value1 == value2;
        }

        public override string GetEntryValue()
        {
            return entry;
        }

        /// <summary>
        /// This holds the date from the last successful CheckEntry. Other code reads it instead of
        /// parsing the text again.
        /// </summary>
        public DateTime DateTimeValue { get; private set; } = DateTime.MinValue;

        public override string ErrorMessage
        {
            get
            {
                return string.Format(Catalog.GetString("This field can be empty or must have the following format: {0}."),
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
