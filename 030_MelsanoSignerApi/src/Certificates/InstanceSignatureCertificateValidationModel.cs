/*
 * Result of validating a certificate: its basic info, a non-nullable days-until-expiration count,
 * the key entry count and a list of warnings.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Certificates;

public class InstanceSignatureCertificateValidationModel
{
    public InstanceSignatureCertificateValidationModel()
    {
    }

    public InstanceSignatureCertificateInfoModel Certificate { get; set; }
    public int DaysUntilExpiration { get; set; }
    public int KeyEntryCount { get; set; }
    public List<InstanceSignatureCertificateValidationWarnings> Warnings { get; set; }
}
