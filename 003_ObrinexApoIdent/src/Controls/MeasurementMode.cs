/*
 * Lists fifteen measurement modes with implicit, positional values; Default is 0, so an unset
 * MeasurementMode reads as Default.
 */
namespace Obrinex.ApoIdent.Controls;

public enum MeasurementMode
{
    Default,
    Liquid,
    LiquidMulti,
    Solid,
    SolidMulti,
    Cannabis,
    Quantification,
    BlackReference,
    WhiteReference,
    Error,
    Transflectance,
    SolidSi,
    SolidMultiSi,
    WhiteReferenceSi,
    TransflectanceAu
}
