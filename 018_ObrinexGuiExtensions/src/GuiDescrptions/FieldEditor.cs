namespace Obrinex.GuiExtensions.GuiDescrptions
{
    /// <summary>
    /// Kind of entry a field is edited with.
    /// </summary>
    public enum FieldEditor
    {
        Text,
        Decimal,
        Date,
        EnumChoice
    }
}
