/*
 * Binds a GenericTextField to a text row. The base class keeps the value and validity in sync, and
 * WriteBack stores edits as Entry.
 */
using Obrinex.ApoIdentCore.SectionManager.Specimen.Generic;
using Obrinex.GuiExtensions;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Obrinex.ApoIdent.ViewModels.GenericQuantifier;

public sealed class SampleTextRowViewModel : SampleRowFieldBase
{
    public SampleTextRowViewModel(GenericTextField field) : base(field)
    {
    }

    protected override void WriteBack(string newValue)
        => ((GenericTextField)field).Entry = newValue;
}
