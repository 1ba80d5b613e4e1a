// Stand-in for the Finder spectrometer driver library (Obrinex.SGS.Benchtop): the Finder's
// referencing options and states.
namespace Obrinex.SGS.Benchtop
{
  /// <summary>
  /// The internal reference wheel of a Finder; None when references are taken externally.
  /// </summary>
  public enum ReferenceWheelVersion
  {
    None
  }

  /// <summary>
  /// Material of the external white reference.
  /// </summary>
  public enum ExternalWhiteReferenceType
  {
    Ptfe
  }

  public enum WhiteReferenceConversionMode
  {
    Off
  }

  /// <summary>
  /// What a Finder is doing.
  /// </summary>
  public enum FinderStatus
  {
    Idle,
    Referencing,
    Recalibrating,
    Measuring,
    Error
  }
}
