/*
 * Extends IInputField with a Field descriptor, an id, a label, an error message and the entry read
 * back as a string.
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.GuiExtensions.GuiDescrptions;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    public interface IGenericField : IInputField
    {
        Field Descriptor{get;}
        string Id{ get;}
        string Label { get; }
        string ErrorMessage { get; }

        string GetEntryValueAsString();
    }
}
