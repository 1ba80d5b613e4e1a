/*
 * Validates a reference quantity made of a text value and a unit. Either both are set with a
 * decimal number, or the value is empty and the unit is None. CheckEntry stores one flag per part
 * so each part can be marked on its own, and the entry is valid only when both flags hold.
 */
using System;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields;

public class ReferenceQuantityField: InputField<ReferenceQuantityEntry>
{
    public ReferenceQuantityField()
    {
        Init();
    }
    
    public override void SetDefaultValue()
    {
        Entry = new ReferenceQuantityEntry();
    }

    private bool CheckQuantityValue()
    {
        if (string.IsNullOrEmpty(entry.QuantityValue))
        {
            // An empty value is fine only together with the None unit. An empty value with a
            // chosen unit fails here.
            return entry.QuatityUnit == ReferenceQuantityTypes.None;
        }
        
        // The field is a number
        return Double.TryParse((entry.QuantityValue), System.Globalization.NumberStyles.AllowDecimalPoint,
        System.Globalization.CultureInfo.CurrentUICulture, out _);
    }

    private bool CheckQuantityUnit()
    {
        // Value "2" with unit None fails here, while the value check passes it. This is the mirror
        // case of the empty value with a unit.
        return entry.QuatityUnit != ReferenceQuantityTypes.None || string.IsNullOrEmpty(entry.QuantityValue);
    }

    protected override bool CheckEntry()
    {
        IsQuantityUnitValid = CheckQuantityUnit();
        IsQuantityValueValid = CheckQuantityValue();

        return IsQuantityUnitValid && IsQuantityValueValid;
    }

    protected override bool Compare(ReferenceQuantityEntry value1, ReferenceQuantityEntry value2)
    {
        // Null on either side, even on both, counts as different.
        if (value1 == null || value2 == null)
        {
            return false;
        }

        return value1.QuantityValue == value2.QuantityValue && value1.QuatityUnit == value2.QuatityUnit;
    }

    public override ReferenceQuantityEntry GetEntryValue() 
    {
        // Returns a copy, so later edits to the field's entry don't reach the returned object.
        return new ReferenceQuantityEntry()
        { 
            QuantityValue = entry.QuantityValue, 
            QuatityUnit = entry.QuatityUnit 
        };
    }
    
    public bool IsQuantityValueValid { get; private set; }
    public bool IsQuantityUnitValid { get; private set; }
    public override string ErrorMessage 
    {
        get => Catalog.GetString("Both fields either have to be filled in with a number or both fields must be empty.");
    }
    public override int FieldLength => 5;
}
