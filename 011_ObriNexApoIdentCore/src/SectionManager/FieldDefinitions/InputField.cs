/*
 * Base class for a typed input field that tracks whether its value is valid and signals changes.
 * Subclasses supply CheckEntry, Compare and the default value, and Init runs SetDefaultValue and
 * then CheckEntry once so IsEntryValid starts out defined. Setting Entry or IsVisible recomputes
 * validity and raises ValueChanged. ValidStateChanged is raised only when the result actually
 * flips, and both events are held back while FireEvent is false.
 */
using System;

namespace Obrinex.ApoIdentCore.SectionManager.FieldDefinitions
{

  public abstract class InputField<T> : IInputField
  {
    protected T entry;
    protected abstract bool CheckEntry();

    public abstract void SetDefaultValue();

    /// <summary>
    /// Uses CheckEntry
    /// </summary>
    protected void Init()
    {
      SetDefaultValue();
      IsEntryValid = CheckEntry();
    }

    protected void CallValidStateChangedEvent()
    {
      if (FireEvent)
      {
        ValidStateChanged?.Invoke(this, EventArgs.Empty); 
      }
    }

    public bool IsEntryValid { get; protected set; }

    public T Entry
    {
      set
      {
        // An equal value, as judged by the subclass's Compare, changes nothing, so neither event
        // fires.
        if (Compare(this.entry, value))
          return;

        this.entry     = value;
        var old        = IsEntryValid;
        IsEntryValid   = CheckEntry();
        // The validity before and after the assignment are compared so ValidStateChanged fires
        // only on a flip, for example false to true, not on every edit.
        var is_changed = !(IsEntryValid == old);

        if (FireEvent)
        {
          ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        if (is_changed)
          CallValidStateChangedEvent();
      }
    }

    public abstract string ErrorMessage { get; }
    public abstract int FieldLength { get; }
    /// <summary>
    /// Only this class can read the getter; a caller sets it to false to change the value without
    /// notifying listeners.
    /// </summary>
    public bool FireEvent { private get; set; } = true;

    public event EventHandler ValidStateChanged;
    public event EventHandler ValueChanged;

    protected abstract bool Compare(T value1, T value2);

    /// <summary>
    /// Use this instead of accessing Entry directly when the value is needed on 
    /// the main thread because Entry is not set on the main thread.
    /// </summary>
    public abstract T GetEntryValue();

    private bool is_visible = true;

    public bool IsVisible 
    {
      get => this.is_visible;
      set
      {
        if (is_visible == value) return;
        is_visible = value;
        var old = IsEntryValid;
        // Validity is rechecked on a visibility change even though the entry is unchanged, and
        // ValueChanged is still raised.
        IsEntryValid = CheckEntry();

        var is_changed = !(IsEntryValid == old);

        if (FireEvent)
        {
          ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        if (is_changed)
          CallValidStateChangedEvent();

      }
    }
  }
}
