/*
 * Binds a GenericDateField to a text row. The base class keeps the value and validity in sync, and
 * WriteBack stores user edits as the field's Entry string.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Obrinex.ApoIdentCore.SectionManager.Specimen.Generic;
using Obrinex.GuiExtensions;

namespace Obrinex.ApoIdent.ViewModels.GenericQuantifier;

public sealed class SampleDateRowViewModel : SampleRowFieldBase
{
    public SampleDateRowViewModel(GenericDateField field) : base(field)
    {
    }

    protected override void WriteBack(string newValue)
        => ((GenericDateField)field).Entry = newValue;
}
