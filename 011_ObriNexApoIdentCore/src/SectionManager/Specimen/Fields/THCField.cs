/*
 * Checks the THC value only while the field is visible. In that case the value must parse as a
 * decimal in the current UI culture and lie within 0 to MaxTHC inclusive.
 */
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields;

public class THCField: InputField<string>
{
    private const int MaxTHC = 35;

    public THCField()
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
        
        // The field is a number
        if (double.TryParse(entry, System.Globalization.NumberStyles.AllowDecimalPoint, 
                            System.Globalization.CultureInfo.CurrentUICulture, out var value)==false)
        {
            return false;
        }
        
        // The value is in the range [0,35]
        return (0.0 <= value && value <= MaxTHC);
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
        get => string.Format(Catalog.GetString("This field is a mandatory field. The value must be between 0 and {0}."), MaxTHC); 
    }
    public override int FieldLength => 4;
}
