/*
 * A free-text comment input that defaults to empty text and counts as valid only when it holds
 * non-whitespace text, with null treated as empty. It shows no error message, and plain string
 * equality decides whether two values match.
 */
using System;
using Catalog = Obrinex.Unix.Catalog;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;

namespace Obrinex.ApoIdentCore.SectionManager.Result.Fields
{
    public class CommentField : InputField<string>
    {
        public CommentField() { this.Init(); }

        public override void SetDefaultValue()
        {
            this.Entry = string.Empty;
        }

        protected override bool CheckEntry()
        {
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

        public override string ErrorMessage => string.Empty;

        public override int FieldLength { get { return (150); } }
    }
}
