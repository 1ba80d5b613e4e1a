/*
 * Base for rows that edit one IGenericField as text, keeping Value and HasError in step with the
 * field. User edits to Value reach the field through the subclass's WriteBack. ValueChanged and
 * ValidStateChanged events from the field update the row in the other direction. The
 * suppress_writeback flag stops these model-driven updates from being written back into the field.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.SectionManager.Specimen.Generic;
using System;

namespace Obrinex.ApoIdent.ViewModels.GenericQuantifier;

public abstract partial class SampleRowFieldBase : ObservableObject
{
    protected readonly IGenericField  field;
    /// <summary>
    /// True only while the row itself copies a model value into Value.
    /// </summary>
    private bool suppress_writeback;

    [ObservableProperty]
    private string value = string.Empty;

    [ObservableProperty]
    private bool hasError;

    [ObservableProperty]
    private int tabOrder;

    protected SampleRowFieldBase(IGenericField field)
    {
        this.field = field;

        // Loading the initial value must not call WriteBack, which would push the field's own
        // value back into it.
        suppress_writeback = true;
        Value = field.GetEntryValueAsString();
        suppress_writeback = false;

        HasError = !field.IsEntryValid;

        // Subscribed only after the initial sync, so the constructor's own assignments cannot
        // trigger these handlers.
        this.field.ValidStateChanged += OnFieldValidStateChanged;
        this.field.ValueChanged      += OnFieldValueChanged;
    }

    public string Id => this.field.Id;

    private void OnFieldValidStateChanged(object sender, EventArgs e)
        => HasError = !field.IsEntryValid;

    private void OnFieldValueChanged(object sender, EventArgs e)
        => Refresh();

    public void Refresh()
    {
        // Skip if the VM is already in sync with the model.
        var current = field.GetEntryValueAsString();

        // Plain string equality: for example, "1.0" against "1" counts as a change and overwrites
        // Value.
        if (Value == current)
        {
            // Still refresh HasError in case validity flipped without a value change.
            HasError = !field.IsEntryValid;
            return;
        }

        // Push the new value into VM without round-tripping back into the field.
        suppress_writeback = true;
        Value = current;
        suppress_writeback = false;

        HasError = !field.IsEntryValid;
    }

    protected abstract void WriteBack(string newValue);

    /// <summary>
    /// Called by the generated Value setter only when the value actually changes. Model-driven
    /// updates are filtered out here.
    /// </summary>
    partial void OnValueChanged(string oldValue, string newValue)
    {
        if (suppress_writeback) 
            return;

        WriteBack(newValue);
    }
}
