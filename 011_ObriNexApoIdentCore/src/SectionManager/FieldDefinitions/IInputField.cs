/*
 * An input field that reports whether its entry is valid, can reset to a default, has a visibility
 * flag, and raises events on validity or value changes. FireEvent is write-only.
 */
using System;

namespace Obrinex.ApoIdentCore.SectionManager.FieldDefinitions
{
    public interface IInputField
    {
        event EventHandler ValidStateChanged;
        event EventHandler ValueChanged;

        void SetDefaultValue();
        bool IsEntryValid { get; }
        bool FireEvent { set; }
        bool IsVisible {get; set;}

    }
}
