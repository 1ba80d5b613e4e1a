/*
 * Accepts an empty price or a number that parses in the current UI culture.
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;


namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields;

public class PriceField: InputField<string>
{
    public PriceField()
    {
        Init();
    }
    public override void SetDefaultValue()
    {
        Entry = string.Empty;
    }

    protected override bool CheckEntry()
    {
        // Empty = OK
        if (string.IsNullOrEmpty(entry))
        {
            return true;
        }
        
        // The field is a number
        return double.TryParse(entry, System.Globalization.NumberStyles.AllowDecimalPoint, 
                               System.Globalization.CultureInfo.CurrentUICulture, out _);
    }

    protected override bool Compare(string value1, string value2)
    {
        return value1 == value2;
    }

    public override string GetEntryValue()
    {
        return entry;
    }

    public string Currency { get; set; }
    public override string ErrorMessage 
    { 
        get => Catalog.GetString("The field can be empty or the value must be a floating point number."); 
    }
    public override int FieldLength => 7;
}
