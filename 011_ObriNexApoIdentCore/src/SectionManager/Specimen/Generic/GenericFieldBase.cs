/*
 * Shared base for descriptor-driven input fields. It keeps the Field descriptor and exposes its
 * Id, a translated Label and the string form of the entry that IGenericField requires. It also
 * sets a default FieldLength of 30, which subclasses such as the date field override.
 */
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    public abstract class GenericFieldBase<T> : Obrinex.ApoIdentCore.SectionManager.FieldDefinitions.InputField<T>, IGenericField
    {
        public Field Descriptor { get; }

        protected GenericFieldBase(Field descriptor)
        {
            Descriptor = descriptor;
        }

        public string Id
        {
            get
            {
                return Descriptor.Id;
            }
        }

        public string Label
        {
            get
            {
                if (!string.IsNullOrEmpty(Descriptor.Label))
                    return Catalog.GetString(Descriptor.Label);

                return string.Empty;
            }
        }

        public abstract string GetEntryValueAsString();

        public override int FieldLength
        {
            get
            {
                return 30;
            }
        }
    }
}
