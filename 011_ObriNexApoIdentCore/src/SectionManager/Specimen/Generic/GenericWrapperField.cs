/*
 * GenericWrapperField lets an existing input field take part in the generic specimen form under a
 * descriptor's Id and label. Validity, visibility and default handling are passed on to the inner
 * field. The string value and error text come from caller-supplied delegates, and the inner
 * field's events are raised again with the wrapper as sender.
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.Unix;
using System;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    // Wraps an existing IInputField with the metadata of a field descriptor.
    // Value and error text are supplied by delegates.

    public sealed class GenericWrapperField : IGenericField, IInputField
    {
        /// <summary>
        /// The wrapped field, which owns the actual entry and validation state.
        /// </summary>
        private readonly IInputField inner;
        /// <summary>
        /// This reads the value for output. A null delegate yields an empty string.
        /// </summary>
        private readonly Func<string> read;
        /// <summary>
        /// A null delegate yields an empty error message.
        /// </summary>
        private readonly Func<string> error_text;

        //--------------------------------------------------------------------------

        public GenericWrapperField(Field descriptor, IInputField inner,
                                   Func<string> read, Func<string> error_text)
        {
            Descriptor = descriptor;
            this.inner = inner;
            this.read = read;
            this.error_text = error_text;

            // These subscriptions live as long as the inner field, and nothing here removes them.
            this.inner.ValidStateChanged += OnInnerValidStateChanged;
            this.inner.ValueChanged += OnInnerValueChanged;
        }

        // IGenericField identity members
        public Field Descriptor { get; }
        /// <summary>
        /// The Id is what GenericSpecimenManager uses to match this wrapper to form and print
        /// descriptors.
        /// </summary>
        public string Id { get { return Descriptor.Id; } }

        public string Label
        {
            get
            {
                // A non-empty label is passed through Catalog for translation. An empty or null
                // label stays empty.
                return string.IsNullOrEmpty(Descriptor.Label)
                    ? string.Empty
                    : Catalog.GetString(Descriptor.Label);
            }
        }

        public string ErrorMessage { get { return error_text?.Invoke() ?? string.Empty; } }

        public string GetEntryValueAsString()
        {
            return read?.Invoke() ?? string.Empty;
        }

        //--------------------------------------------------------------------------

        public event EventHandler ValidStateChanged;
        public event EventHandler ValueChanged;

        private void OnInnerValidStateChanged(object sender, EventArgs e)
        {
            // The event is raised again with the wrapper as sender, so listeners see the generic
            // field rather than the inner one.
            ValidStateChanged?.Invoke(this, e);
        }

        private void OnInnerValueChanged(object sender, EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        // IInputField members — all delegate to inner
        public void SetDefaultValue() { inner.SetDefaultValue(); }
        public bool IsEntryValid { get { return inner.IsEntryValid; } }
        /// <summary>
        /// FireEvent is write-only and is set on the inner field, which is how
        /// GenericSpecimenManager.Reset's switching reaches the real field.
        /// </summary>
        public bool FireEvent { set { inner.FireEvent = value; } }

        public bool IsVisible
        {
            get { return inner.IsVisible; }
            set { inner.IsVisible = value; }
        }
    }
}
