/*
 * Basic identity and validity period of a certificate; the validation model uses it as its
 * Certificate property.
 */
using System;

namespace Melsano.Signer.Api.Certificates;

public class InstanceSignatureCertificateInfoModel
{
    public InstanceSignatureCertificateInfoModel()
    {
    }

    public string SubjectDisplayName { get; set; }
    public string IssuerDisplayName { get; set; }
    public string SerialNumber { get; set; }
    public string ThumbprintSha256 { get; set; }
    public DateTimeOffset ValidityStart { get; set; }
    public DateTimeOffset ValidityEnd { get; set; }
}
