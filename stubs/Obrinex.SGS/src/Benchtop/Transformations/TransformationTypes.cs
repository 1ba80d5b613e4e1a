// Stand-in for the Finder spectrometer driver library (Obrinex.SGS.Benchtop.Transformations):
// the transformations Finder.Process can apply to a spectrum.
namespace Obrinex.SGS.Benchtop.Transformations
{
  public enum TransformationTypes
  {
    None,
    FirstDerivativeFirstOrderPolynomialCorrection
  }
}
