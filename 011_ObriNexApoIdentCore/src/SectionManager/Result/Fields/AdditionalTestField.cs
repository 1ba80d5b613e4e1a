/*
 * A string input whose emptiness counts as an error only while IsMandatory is set. Toggling that
 * flag re-runs the check at once and raises ValidStateChanged only when validity actually flips.
 * The default entry is empty text, and values match by plain string equality.
 */
using System;
using Catalog = Obrinex.Unix.Catalog;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;

namespace Obrinex.ApoIdentCore.SectionManager.Result.Fields
{
    public class AdditionalTestField : InputField<string>
    {
        private bool is_mandatory;

        public AdditionalTestField() { this.Init(); }

        public override void SetDefaultValue()
        {
            this.Entry = string.Empty;
        }

        protected override bool CheckEntry()
        {
            if (!this.is_mandatory) { return true; }
            // Null and whitespace-only text both count as empty, so an entry of "  " fails while
            // the field is mandatory.
            return !string.IsNullOrEmpty((this.entry ?? string.Empty).Trim());
        }

        protected override bool Compare(string value1,
                                        string value2)
        {
            return (value1 == value2);
        }

        public override string GetEntryValue()
        {
            return this.entry;
        }

        public bool IsMandatory
        {
            get
            {
                return this.is_mandatory;
            }
            set
            {
                if (this.is_mandatory == value) { return; }
                this.is_mandatory = value;
                // Example: switching from optional to mandatory with an empty entry turns validity
                // from true to false and fires the event; an already-filled entry stays valid and
                // fires nothing.
                var nextValue = this.CheckEntry();
                var call_validstatechanged_event = this.IsEntryValid != nextValue;
                this.IsEntryValid = nextValue;
                if (call_validstatechanged_event) { this.CallValidStateChangedEvent(); }
            }
        }

        public override string ErrorMessage => Catalog.GetString("This input field is mandatory.");

        public override int FieldLength { get { return (-1); } }
    }
}
