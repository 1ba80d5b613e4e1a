/*
 * GenericTextField is a text input driven by a field descriptor. Its default value comes from the
 * descriptor, and the required check applies only when the field is visible and the descriptor
 * marks it as required. The value is returned as entered, or as an empty string for string output.
 */
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    public class GenericTextField : GenericFieldBase<string>
    {
        public GenericTextField(Field descriptor) : base(descriptor)
        {
            Init();
        }

        public override void SetDefaultValue()
        {
            // A null descriptor default becomes an empty string, so the entry is never null after
            // a reset.
            Entry = Descriptor.DefaultValue ?? string.Empty;
        }

        protected override bool CheckEntry()
        {
            // A hidden field always passes, so a required field that is hidden does not block
            // completion.
            if (!IsVisible)
            {
                return true;
            }

            if (!Descriptor.Required)
            {
                return true;
            }

            // For a required field, whitespace-only text such as "  " counts as empty and is
            // invalid.
            return !string.IsNullOrEmpty((entry ?? string.Empty).Trim());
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
            // Callers that build strings get "" instead of null.
            return entry ?? string.Empty;
        }

        public override string ErrorMessage
        {
            get
            {
                return Catalog.GetString("This input field is mandatory.");
            }
        }
    }
}
