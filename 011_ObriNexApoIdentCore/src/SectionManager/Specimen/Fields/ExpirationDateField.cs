/*
 * ExpirationDateField is a mandatory date input. A blank entry is invalid. Otherwise the raw text
 * must be at least FieldLength characters and parse as a date in the current UI culture, and the
 * parsed date is kept in DateTimeValue (DateTime.MinValue when there is none).
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;
using System;
using System.Globalization;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields
{
    public class ExpirationDateField : InputField<string>
    {
        public ExpirationDateField()
        {
            Init();
        }

        public override void SetDefaultValue()
        {
            Entry = string.Empty;
            DateTimeValue = DateTime.MinValue;
        }

        protected override bool CheckEntry()
        {
            string e = (entry ?? string.Empty).Trim();

            // Unlike the optional delivery date, a blank entry here fails validation.
            if (string.IsNullOrEmpty(e))
            {
                DateTimeValue = DateTime.MinValue;
                return false;
            }

            // Here the length only has to reach the minimum of 10; it does not have to equal it. A
            // 9-character entry is rejected before parsing.
            if (entry.Length < FieldLength)
            {
                return false;
            }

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
        /// The date from the last successful CheckEntry, or DateTime.MinValue after a reset or a
        /// blank or unparseable entry.
        /// </summary>
        public DateTime DateTimeValue { get; private set; } = DateTime.MinValue;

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
