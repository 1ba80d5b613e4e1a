/*
 * CBDField is a numeric input that must be a decimal between 0 and 20 inclusive whenever the field
 * is visible. It is parsed with the current UI culture, and the entry text is kept as the value.
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;
using System.Globalization;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields
{
    public class CBDField : InputField<string>
    {
        public CBDField()
        {
            Init();
        }

        public override void SetDefaultValue()
        {
            Entry = string.Empty;
        }

        protected override bool CheckEntry()
        {
            // A hidden field always passes, so it can never block validation of the whole form.
            if (!IsVisible)
            {
                return true;
            }

            // Only a decimal point is allowed, with no sign, spaces or thousands separators, so
            // "-1" and "" fail to parse and are invalid. "12.5" (with a '.' culture) passes, while
            // "25" parses but fails the upper bound of 20.
            return double.TryParse(entry, NumberStyles.AllowDecimalPoint,
                                   CultureInfo.CurrentUICulture, out double value) && (value >= 0) && (value <= 20);
        }

        protected override bool Compare(string value1, string value2)
        {
            return value1 == value2;
        }

        public override string GetEntryValue()
        {
            return entry;
        }

        public override string ErrorMessage
        {
            get
            {
                // The upper bound 20 is passed in separately here. It must match the limit checked
                // in CheckEntry.
                return string.Format(Catalog.GetString("This field is a mandatory field. The value must be between 0 and {0}."), 20);
            }
        }

        public override int FieldLength
        {
            get
            {
                // Four characters are enough for values such as "20.0" or "12.5".
                return 4;
            }
        }
    }
}
