/*
 * DistributorField is an optional free-text input of up to 30 characters that accepts any entry,
 * including empty or null, and has no error text.
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields
{
    public class DistributorField : InputField<string>
    {
        public DistributorField()
        {
            Init();
        }

        public override void SetDefaultValue()
        {
            Entry = string.Empty;
        }

        protected override bool CheckEntry()
        {
            // Any entry is valid, so this field never blocks completion.
            return true;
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
                // The error text is empty because validation never fails.
                return string.Empty;
            }
        }

        public override int FieldLength
        {
            get
            {
                return 30;
            }
        }
    }
}
