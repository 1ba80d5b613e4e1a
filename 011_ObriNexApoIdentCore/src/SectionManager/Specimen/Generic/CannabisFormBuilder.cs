/*
 * Describes the cannabis sample entry form as static data: one form with a general specimen
 * section and a cannabis section, each laid out on a two-column grid by row and column numbers.
 * Build assembles a fresh Form from the two private section builders, in the order the sections
 * appear. CannabisWrapperBuilder calls Build and maps every field Id to a SpecimenManager field,
 * so an Id added here without a matching case there makes that builder throw
 * NotSupportedException.
 */
using Obrinex.GuiExtensions.GuiDescrptions;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    /// <summary>
    /// Stateless; the field Id strings are the keys CannabisWrapperBuilder.Wrap switches on.
    /// </summary>
    public static class CannabisFormBuilder
    {
        /// <summary>
        /// Returns a new instance on each call, so a caller can change the result without affecting
        /// later calls.
        /// </summary>
        public static Form Build()
        {
            return new Form
            {
                ExtensionId = "PLSA_001",
                Title = "Sample data",
                Sections =
                {
                    BuildSpecimenSection(),
                    BuildCannabisSection(),
                },
            };
        }

        /// <summary>
        /// Fills rows 1 to 5, with row 5 using only column 1. Producer, batch and expiration date
        /// are the required fields here, and batch is the one flagged for use in file names.
        /// </summary>
        private static Section BuildSpecimenSection()
        {
            // Each unit's DefaultValue here equals the Value of one of its own choices: Gramm, EUR
            // and Days.
            return new Section
            {
                Id = "specimen",
                Title = "Sample data",
                Columns = 2,
                Fields =
                {
                    new Field { Id = "cas_number", Label = "CAS number", Editor = FieldEditor.Text, Row = 1, Column = 1 },
                    new Field { Id = "producer", Label = "Producer", Editor = FieldEditor.Text, Required = true, Row = 1, Column = 2 },
                    new Field { Id = "batch", Label = "Batch", Editor = FieldEditor.Text, Required = true, UseForFileName = true, Row = 2, Column = 1 },
                    new Field
                    {
                        Id = "reference_quantity", Label = "Reference quantity", Editor = FieldEditor.Decimal, Min = 0.0, Row = 2, Column = 2,
                        Unit = new Unit
                        {
                            Id = "reference_quantity_unit",
                            DefaultValue = "Gramm",
                            Choices =
                            {
                                new Choice { Value = "Gramm", Label = "g" },
                                new Choice { Value = "Milligramm", Label = "mg" },
                            },
                        },
                    },
                    new Field { Id = "distributor", Label = "Distributor", Editor = FieldEditor.Text, Row = 3, Column = 1 },
                    new Field
                    {
                        Id = "price", Label = "Price", Editor = FieldEditor.Decimal, Min = 0.0, Row = 3, Column = 2,
                        Unit = new Unit
                        {
                            Id = "price_currency",
                            DefaultValue = "EUR",
                            Choices = { new Choice { Value = "EUR", Label = "€" } },
                        },
                    },
                    new Field { Id = "expiration_date", Label = "Expiration date", Editor = FieldEditor.Date, Required = true, Row = 4, Column = 1 },
                    new Field
                    {
                        Id = "grace_period", Label = "Grace period", Editor = FieldEditor.Decimal, Min = 0.0, Row = 4, Column = 2,
                        Unit = new Unit
                        {
                            Id = "grace_period_unit",
                            DefaultValue = "Days",
                            Choices =
                            {
                                new Choice { Value = "Days", Label = "days" },
                                new Choice { Value = "Months", Label = "months" },
                            },
                        },
                    },
                    new Field { Id = "delivery_date", Label = "Delivery date", Editor = FieldEditor.Date, Row = 5, Column = 1 },
                },
            };
        }

        /// <summary>
        /// Holds the bounds that GenericDecimalField.CheckEntry tests. THC must lie from 0 to 35
        /// and CBD from 0 to 20, both inclusive, so 35.0 passes and 35.1 fails. All three fields
        /// are required.
        /// </summary>
        private static Section BuildCannabisSection()
        {
            return new Section
            {
                Id = "cannabis",
                Title = "Cannabis",
                Columns = 2,
                Fields =
                {
                    new Field { Id = "thc", Label = "THC content", Editor = FieldEditor.Decimal, Required = true, Min = 0.0, Max = 35.0, Row = 1, Column = 1 },
                    new Field { Id = "cbd", Label = "CBD content", Editor = FieldEditor.Decimal, Required = true, Min = 0.0, Max = 20.0, Row = 1, Column = 2 },
                    new Field { Id = "variety", Label = "Variety", Editor = FieldEditor.Text, Required = true, Row = 2, Column = 1 },
                },
            };
        }
    }
}
