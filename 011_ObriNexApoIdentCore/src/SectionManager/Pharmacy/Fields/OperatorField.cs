/*
 * Mandatory text input for the operator's name. The entry defaults to empty and is valid only when
 * it holds at least one non-whitespace character. Values are compared by exact string equality,
 * and the field reports a length of 30.
 */
using Obrinex.Unix;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.Remoting;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.SGS;
using System;
using System.Text;
using Obrinex.ApoIdentCommon.ApoConfig;

namespace Obrinex.ApoIdentCore.SectionManager.Pharmacy.Fields
{
    public class OperatorField : InputField<string>
    {
        public OperatorField()
        {
            Init();
        }

        public override void SetDefaultValue()
        {
            Entry = string.Empty;
        }

        protected override bool CheckEntry()
        {
            // The null guard makes an entry that was never set count as invalid instead of
            // throwing; for example "   " trims to empty and fails.
            return !string.IsNullOrEmpty((entry ?? string.Empty).Trim());
        }

        protected override bool Compare(string value1, string value2)
        {
            return value1 == value2;
        }

        /// <summary>
        /// Returns the raw entry without trimming, so leading and trailing spaces are kept in the
        /// value handed on.
        /// </summary>
        public override string GetEntryValue() => entry;

        public override string ErrorMessage
        {
            get
            {
                // Validation fails only on a missing or blank entry, so this single message covers
                // every failure.
                return Catalog.GetString("This input field is mandatory.");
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
