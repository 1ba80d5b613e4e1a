/*
 * Flags enum of development modes; None is 0 and Report is bit 1.
 */
using System;

namespace Obrinex.ApoIdentCore.SoftwareDevelopment
{
    [Flags]
    public enum DevelopmentMode
    {
        None = 0x00,

        Report = 1
    }
}
