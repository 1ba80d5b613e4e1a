/*
 * A yes/no input that defaults to false and always reports itself valid, so it needs no error
 * text. Values match by plain boolean equality, and ResultManager fills it from the identification
 * outcome.
 */
using Catalog = Obrinex.Unix.Catalog;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;

namespace Obrinex.ApoIdentCore.SectionManager.Result.Fields
{
    public class CustomerEvaluationField : InputField<bool>
    {
        public CustomerEvaluationField() { this.Init(); }

        public override void SetDefaultValue()
        {
            this.Entry = false;
        }

        protected override bool CheckEntry()
        {
            return (true);
        }

        protected override bool Compare(bool value1,
                                        bool value2)
        {
            return (value1 == value2);
        }

        public override bool GetEntryValue()
        {
            return this.entry;
        }

        public override string ErrorMessage => string.Empty;
        public override int FieldLength { get { return (-1); } }
    }
}
