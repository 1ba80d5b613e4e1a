/*
 * Stores a BAKMarkingState as an input field. It starts at NONE, accepts every entry, compares
 * values with == and returns the stored entry as is. It reports an empty error message and a field
 * length of -1.
 */
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;

namespace Obrinex.ApoIdentCore.SectionManager.Substance.Fields
{
    public class BakMarkingField : InputField<BAKMarkingState>
    {
        public BakMarkingField()
        {
            Init();
        }

        public override void SetDefaultValue()
        {
            Entry = BAKMarkingState.NONE;
        }

        protected override bool CheckEntry()
        {
            // Every enum value passes this check, NONE included.
            return true;
        }

        protected override bool Compare(BAKMarkingState value1, BAKMarkingState value2)
        {
            return value1 == value2;
        }

        public override BAKMarkingState GetEntryValue()
        {
            return entry;
        }

        public override string ErrorMessage => string.Empty;

        public override int FieldLength => -1;
    }
}
