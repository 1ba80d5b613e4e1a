/*
 * Implements a numeric input field whose text is checked against the descriptor's Required, Min
 * and Max settings. The entry stays a string, and the parsed number is not kept.
 */
using System.Globalization;
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    public class GenericDecimalField : GenericFieldBase<string>
    {
        public GenericDecimalField(Field descriptor) : base(descriptor)
        {
            Init();
        }

        public override void SetDefaultValue()
        {
            Entry = Descriptor.DefaultValue ?? string.Empty;
        }

        /// <summary>
        /// Checks run in this order: a hidden field passes, and an empty one passes only if it is
        /// not Required. The text is then parsed in the current UI culture, allowing only a leading
        /// sign and a decimal point, so thousands separators or exponents fail. Bounds are
        /// inclusive: with Min 0 and Max 35, "35" passes and "-1" fails.
        /// </summary>
        protected override bool CheckEntry()
        {
            if (!IsVisible)
                return true;

            if (string.IsNullOrEmpty((entry ?? string.Empty).Trim()))
                return !Descriptor.Required;

            if (!double.TryParse(entry, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.CurrentUICulture, out var value))
                return false;

            if (Descriptor.Min.HasValue && value < Descriptor.Min.Value)
                return false;

            if (Descriptor.Max.HasValue && value > Descriptor.Max.Value)
                return false;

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

        public override string GetEntryValueAsString()
        {
            return entry ?? string.Empty;
        }

        /// <summary>
        /// Picks the message by which bounds the descriptor sets, testing both first, then Min,
        /// then Max. With no bounds it falls back to a plain number message.
        /// </summary>
        public override string ErrorMessage
        {
            get
            {
                if (Descriptor.Min.HasValue && Descriptor.Max.HasValue)
                    return string.Format(Catalog.GetString("This field is a mandatory field. The value must be between {0} and {1}."), Descriptor.Min.Value, Descriptor.Max.Value);

                if (Descriptor.Min.HasValue)
                    return string.Format(Catalog.GetString("The value must be greater than or equal to {0}."), Descriptor.Min.Value);

                if (Descriptor.Max.HasValue)
                    return string.Format(Catalog.GetString("The value must be less than or equal to {0}."), Descriptor.Max.Value);

                return Catalog.GetString("The value must be a number.");
            }
        }
    }
}
