/*
 * Builds the cannabis form descriptor and pairs each of its fields with the matching typed field
 * of a SpecimenManager, so generic form code can read values and error messages from the existing
 * fields. Build walks the sections and their fields in descriptor order and wraps each one through
 * Wrap. It returns the form together with a list in that same order. Wrap chooses the manager
 * field by the descriptor Id and hands GenericWrapperField deferred getters rather than current
 * values.
 */
using System;
using System.Collections.Generic;
using Obrinex.ApoIdentCore.SectionManager.Specimen;
using Obrinex.GuiExtensions.GuiDescrptions;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    /// <summary>
    /// Wraps each classic field of the SpecimenManager into an IGenericField
    /// using lambdas for the value and the error message.
    /// </summary>
    public static class CannabisWrapperBuilder
    {
        /// <summary>
        /// The list has one entry per descriptor field, twelve for the current form, ordered by
        /// section and then by field. Any unmapped Id aborts the whole build with
        /// NotSupportedException.
        /// </summary>
        public static (Form Form, List<IGenericField> Fields) Build(Obrinex.ApoIdentCore.SectionManager.Specimen.SpecimenManager mgr)
        {
            var form = CannabisFormBuilder.Build();
            var generic_fields = new List<IGenericField>();

            foreach (var section in form.Sections)
            {
                foreach (var field in section.Fields)
                {
                    generic_fields.Add(Wrap(field, mgr));
                }
            }

            return (form, generic_fields);
        }

        /// <summary>
        /// The lambdas capture mgr and read it only when invoked, so each wrapper reports the
        /// manager field's value and message at that moment, not at build time. Each case passes
        /// the same manager field as the wrapped object and as the source of both getters.
        /// </summary>
        private static IGenericField Wrap(Field field, Obrinex.ApoIdentCore.SectionManager.Specimen.SpecimenManager mgr)
        {
            switch (field.Id)
            {
                case "cas_number":
                    return new GenericWrapperField(field,
                        mgr.CasNumber,
                        () => mgr.CasNumber.GetEntryValue(),
                        () => mgr.CasNumber.ErrorMessage);

                case "producer":
                    return new GenericWrapperField(field,
                        mgr.Producer,
                        () => mgr.Producer.GetEntryValue(),
                        () => mgr.Producer.ErrorMessage);

                case "batch":
                    return new GenericWrapperField(field,
                        mgr.Batch,
                        () => mgr.Batch.GetEntryValue(),
                        () => mgr.Batch.ErrorMessage);

                // Only the QuantityValue part of the entry is exposed. The null-conditional yields
                // null instead of throwing when GetEntryValue returns null.
                case "reference_quantity":
                    return new GenericWrapperField(field,
                        mgr.ReferenceQuantity,
                        () => mgr.ReferenceQuantity.GetEntryValue()?.QuantityValue,
                        () => mgr.ReferenceQuantity.ErrorMessage);

                case "distributor":
                    return new GenericWrapperField(field,
                        mgr.Distributor,
                        () => mgr.Distributor.GetEntryValue(),
                        () => mgr.Distributor.ErrorMessage);

                case "price":
                    return new GenericWrapperField(field,
                        mgr.Price,
                        () => mgr.Price.GetEntryValue(),
                        () => mgr.Price.ErrorMessage);

                case "expiration_date":
                    return new GenericWrapperField(field,
                        mgr.ExpirationDate,
                        () => mgr.ExpirationDate.GetEntryValue(),
                        () => mgr.ExpirationDate.ErrorMessage);

                // Follows the reference quantity pattern: only GracePeriodValue is exposed, and a
                // null entry gives a null value.
                case "grace_period":
                    return new GenericWrapperField(field,
                        mgr.GracePeriod,
                        () => mgr.GracePeriod.GetEntryValue()?.GracePeriodValue,
                        () => mgr.GracePeriod.ErrorMessage);

                case "delivery_date":
                    return new GenericWrapperField(field,
                        mgr.DeliveryDate,
                        () => mgr.DeliveryDate.GetEntryValue(),
                        () => mgr.DeliveryDate.ErrorMessage);

                case "thc":
                    return new GenericWrapperField(field,
                        mgr.THC,
                        () => mgr.THC.GetEntryValue(),
                        () => mgr.THC.ErrorMessage);

                case "cbd":
                    return new GenericWrapperField(field,
                        mgr.CBD,
                        () => mgr.CBD.GetEntryValue(),
                        () => mgr.CBD.ErrorMessage);

                case "variety":
                    return new GenericWrapperField(field,
                        mgr.Variety,
                        () => mgr.Variety.GetEntryValue(),
                        () => mgr.Variety.ErrorMessage);

                // Reached for any Id without a case above, for example a field added to
                // CannabisFormBuilder but not mapped here.
                default:
                    throw new NotSupportedException($"CannabisWrapperBuilder: no classic field mapped for id '{field.Id}'.");
            }
        }
    }
}
