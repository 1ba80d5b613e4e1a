/*
 * Chooses the generic field class for a descriptor by its Editor kind: text, decimal or date.
 * EnumChoice and any other kind throw NotSupportedException, so descriptors that use them cannot
 * be created here.
 */
using System;
using Obrinex.GuiExtensions.GuiDescrptions;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    public static class GenericFieldFactory
    {
        /// <summary>
        /// Each call returns a new field, initialized by its own constructor.
        /// </summary>
        public static IGenericField Create(Field field)
        {
            switch (field.Editor)
            {
                case FieldEditor.Text:
                    return new GenericTextField(field);

                case FieldEditor.Decimal:
                    return new GenericDecimalField(field);

                case FieldEditor.Date:
                    return new GenericDateField(field);

                case FieldEditor.EnumChoice:
                    throw new NotSupportedException("FieldEditor.EnumChoice is not yet supported in the generic specimen mode.");

                default:
                    throw new NotSupportedException($"FieldEditor {field.Editor} is not supported.");
            }
        }
    }
}
