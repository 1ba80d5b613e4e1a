/*
 * Makes the variety mandatory only while the field is visible. The entry then needs at least one
 * non-whitespace character.
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields;

public class VarietyField: InputField<string>
{
    public VarietyField()
    {
        Init();
    }

    public override void SetDefaultValue()
    {
        Entry = string.Empty;
    }

    protected override bool CheckEntry()
    {
        // It is not at mandatory if the field is invisible.
        if (IsVisible == false)
        {
            return true;
        }
        
        // Null is treated like an empty string so Trim can't throw. A value made only of spaces
        // fails.
        var field = entry ?? string.Empty;

        return !string.IsNullOrEmpty(field.Trim());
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
        get => Catalog.GetString("This input field is mandatory."); 
    }
    public override int FieldLength => 30;
}
