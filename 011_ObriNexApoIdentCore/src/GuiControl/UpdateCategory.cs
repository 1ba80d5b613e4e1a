/*
 * Bit flags for update kinds, combinable with bitwise OR.
 */
using System;

namespace Obrinex.ApoIdentCore.GuiControl
{
    [Flags]
    public enum UpdateCategory
    {
        None = 0,
        Sensitives  = 1 << 0,
        ValidStates = 1 << 1,
        SetValues   = 1 << 2,
        SpecialCases = 1 << 3,

        /// <summary>
        /// Reset covers the four low bits, 15; All adds ReloadValues (16), giving 31.
        /// </summary>
        Reset = Sensitives | ValidStates | SetValues | SpecialCases,
        ReloadValues = 1 << 4,
        All = Sensitives | ValidStates | SetValues | SpecialCases | ReloadValues,
    }
}
