/*
 * BatchField is a mandatory free-text input for a batch value, built on InputField<string>. An
 * entry is valid only if something other than whitespace remains after trimming, and it is stored
 * and returned exactly as typed.
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;
using System;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields
{
    public class BatchField : InputField<string>
    {
        public BatchField()
        {
            // Init is inherited and not shown here; each field class in this folder calls it as
            // the last constructor step.
            Init();
        }

        public override void SetDefaultValue()
        {
            Entry = string.Empty;
        }

        protected override bool CheckEntry()
        {
            // A null entry is treated as empty, so null, "" and "   " are all rejected.
            // GetEntryValue still returns the untrimmed text.
            string e = (entry ?? string.Empty).Trim();
            return !string.IsNullOrEmpty(e);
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
                return Catalog.GetString("This input field is mandatory.");
            }
        }

        public override int FieldLength
        {
            get
            {
                // This is the allowed input length. Nothing in CheckEntry enforces it.
                return 30;
            }
        }
    }
}
