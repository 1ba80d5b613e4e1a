using System;
using Obrinex.Common.I18n;

namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// Batch (BAK) marking of a substance. NONCONFORMANT stands alone; the three other markings
    /// combine. NONE is no marking.
    /// </summary>
    [Flags]
    public enum BAKMarkingState
    {
        NONE = 0,
        [I18NEnumGetString("Acceptable age by import")]
        ACCEPTABLE_AGE_BY_IMPORT = 1,
        [I18NEnumGetString("Acceptable age by user")]
        ACCEPTABLE_AGE_USER = 2,
        [I18NEnumGetString("Irregularity")]
        IRREGULARITY = 4,
        [I18NEnumGetString("Nonconformant")]
        NONCONFORMANT = 8
    }
}
