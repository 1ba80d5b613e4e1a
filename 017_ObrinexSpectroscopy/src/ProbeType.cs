namespace Obrinex.Spectroscopy
{
    /// <summary>
    /// Measuring head of a Finder: standard (SD) or bottle (Bf) probe, their passive variants and
    /// the transflectance sample chambers.
    /// </summary>
    public enum ProbeType
    {
        SD,
        Bf,
        PassiveSD,
        PassiveBf,
        TransflectForbitSampleChamber,
        FiberTransflectForbitSampleChamber
    }
}
