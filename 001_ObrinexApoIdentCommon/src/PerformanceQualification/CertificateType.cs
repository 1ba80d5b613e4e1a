/*
 * Performance qualification certificate kinds, serialized under a fixed data-contract name and
 * namespace.
 */
using System.Runtime.Serialization;

namespace Obrinex.ApoIdentCommon.PerformanceQualification
{
    [DataContract(
        Name = "CertificateType",
        Namespace = "http://www.obrinex.com/apoidentcommon/pqtool"
    )]
    public enum CertificateType
    {
        [EnumMember] Reflectance,
        [EnumMember] Wavelength,
    }
}
