/*
 * Binds a GenericDecimalField to a text row. The base class keeps the value and validity in sync,
 * and WriteBack stores edits as the field's Entry.
 */
using Obrinex.ApoIdentCore.SectionManager.Specimen.Generic;
using Obrinex.GuiExtensions;

namespace Obrinex.ApoIdent.ViewModels.GenericQuantifier;

public sealed class SampleDecimalRowViewModel : SampleRowFieldBase
{
    public SampleDecimalRowViewModel(GenericDecimalField field) : base(field)
    {
    }

    protected override void WriteBack(string newValue)
        => ((GenericDecimalField)field).Entry = newValue;
}
