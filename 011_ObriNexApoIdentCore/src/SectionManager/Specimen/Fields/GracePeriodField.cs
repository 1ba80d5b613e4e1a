/*
 * Validates a grace period made of a text value and a unit: either both are set with a whole
 * number, or the value is empty and the unit is None. CheckEntry stores a separate flag for each
 * part and then calls UpdatePlural. UpdatePlural compares the last parsed number with the one from
 * the previous check and updates ValueWantsPlural, which raises PluralChanged only when it flips.
 */
using System;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCore.SectionManager.FieldDefinitions;
using Obrinex.Unix;


namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Fields;

public class GracePeriodField: InputField<GracePeriodEntry>
{
    /// <summary>
    /// Written as a side effect of TryParse in CheckGracePeriodValue. A failed parse sets it to 0,
    /// which counts as plural.
    /// </summary>
    private int int_value;
    private int old_int_value;

    public event EventHandler PluralChanged;

    /// <summary>
    /// Starts true to match int_value 0.
    /// </summary>
    private bool value_wants_plural = true;
    public GracePeriodField()
    {
        Init();
        int_value     = 0;
        old_int_value = 0;
        ValueWantsPlural = true;
    }

    public override void SetDefaultValue()
    {
        Entry = new GracePeriodEntry();
    }
    
    private bool CheckGracePeriodValue()
    {
        if (string.IsNullOrEmpty(entry.GracePeriodValue))
        {
            // Returns without parsing, so int_value keeps its last number and the plural state
            // stays as it was.
            return entry.GracePeriodUnit == GracePeriodTypes.None;
        }
        
        // NumberStyles.None accepts digits only: "12" gives 12, while "-1", " 3" and "1.5" fail.
        return Int32.TryParse(entry.GracePeriodValue, System.Globalization.NumberStyles.None,
        System.Globalization.CultureInfo.CurrentUICulture, out int_value);
    }

    private bool CheckGracePeriodUnit()
    {
        // Value "5" with unit None fails here but passes the value check. Value "" with unit Days
        // passes here but fails the value check. The two flags therefore mark which part is at
        // fault.
        return entry.GracePeriodUnit != GracePeriodTypes.None || string.IsNullOrEmpty(entry.GracePeriodValue);
    }

    protected override bool CheckEntry()
    {
        IsQuantityUnitValid = CheckGracePeriodUnit();
        IsQuantityValueValid = CheckGracePeriodValue();

        UpdatePlural();

        return IsQuantityUnitValid && IsQuantityValueValid;
    }

    private void UpdatePlural()
    {
        // For example, int_value 1 after 0 updates the flag to singular. Checking 1 again changes
        // nothing.
        bool should_be_updated = (int_value != old_int_value);

        old_int_value = int_value;
        
        if (should_be_updated)
        {
            ValueWantsPlural = int_value != 1;
        }
    }

    protected override bool Compare(GracePeriodEntry value1, GracePeriodEntry value2)
    {
        // A null on either side, even on both, counts as different.
        if (value1 == null || value2 == null)
        {
            return false;
        }

        return value1.GracePeriodUnit == value2.GracePeriodUnit && value1.GracePeriodValue == value2.GracePeriodValue;
    }

    public override GracePeriodEntry GetEntryValue() 
    {
        // Returns a copy, so callers can't change the field's entry through it.
        return new GracePeriodEntry()
        { 
            GracePeriodValue = entry.GracePeriodValue, 
            GracePeriodUnit = entry.GracePeriodUnit 
        };
    }
    
    public bool ValueWantsPlural
    {
        get => value_wants_plural;
        private set
        {
            if (value_wants_plural == value)
            {
                return;
            }

            value_wants_plural = value;
            PluralChanged?.Invoke(this, EventArgs.Empty);

        }
    }
    public bool IsQuantityValueValid { get; private set; }
    public bool IsQuantityUnitValid { get; private set; }
    public override string ErrorMessage 
    {
        get => Catalog.GetString("Both fields either have to be filled in with a number or both fields must be empty.");
    }
    public override int FieldLength => 5;
}
