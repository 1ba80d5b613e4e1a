using System;

namespace Obrinex.ApoIdentCore.Reporting.Protocol
{
    /// <summary>
    /// Bit flags; All sets all three bits, value 7.
    /// </summary>
    [Flags]
    public enum PdfCreationStates
    {
        CreateTwoPages = 0x01, // Specifies whether all pages are created as one or two pages
        TryMode        = 0x02, // Specifies whether the object is meant to draw in try mode
        Init           = 0x04,

        All = CreateTwoPages | TryMode | Init
    }
}
