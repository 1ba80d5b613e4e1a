/*
 * Makes the producer mandatory: the entry must hold at least one non-whitespace character.
 */
using System;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;


namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields;

public class ProducerField: InputField<string>
{
    public ProducerField()
    {
        Init();
    }
    
    public override void SetDefaultValue()
    {
        Entry = string.Empty;
    }

    protected override bool CheckEntry()
    {
        // Null is treated like an empty string, so Trim can't throw, and input made only of spaces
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
