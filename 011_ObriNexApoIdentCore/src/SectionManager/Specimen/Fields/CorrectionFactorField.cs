/*
 * CorrectionFactorField is an optional decimal input. It is valid when hidden, when empty, or when
 * the text parses as an unsigned decimal in the current UI culture, and the text itself is kept as
 * the value.
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;
using System.Globalization;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields
{
    public class CorrectionFactorField : InputField<string>
    {
        public CorrectionFactorField()
        {
            Init();
        }

        public override void SetDefaultValue()
        {
            Entry = string.Empty;
        }

        protected override bool CheckEntry()
        {
            // A hidden field always passes so that it never affects whether the form is complete.
            if (!IsVisible)
            {
                return true;
            }

            // An empty entry is allowed, which makes the factor optional even when the field is
            // visible.
            if (string.IsNullOrEmpty(entry))
            {
                return true;
            }

            // The parsed number is discarded, and only its parseability matters. With
            // AllowDecimalPoint alone, "1.5" passes in a '.' culture, but "-1" and " 1.5" fail.
            return double.TryParse(entry, NumberStyles.AllowDecimalPoint,
                                   CultureInfo.CurrentUICulture, out double _);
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
                return Catalog.GetString("The field can be empty or the value must be a floating point number.");
            }
        }

        public override int FieldLength
        {
            get
            {
                return 5;
            }
        }
    }
}
