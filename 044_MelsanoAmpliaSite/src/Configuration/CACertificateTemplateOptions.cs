/*
 * Settings for CA certificate templates; nullable members stay null when they are not configured,
 * while RandomSerialNumber defaults to false.
 */
namespace Melsano.Amplia.Site.Configuration;

using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Orders;

public class CACertificateTemplateOptions
{
    public List<CertificatePolicyModel>? Policies { get; set; }
    public bool? IncludeSubjectKeyId { get; set; }
    public bool? IncludeAuthorityKeyId { get; set; }
    public List<KeyUsages>? KeyUsages { get; set; }
    public List<ExtendedKeyUsages>? ExtendedKeyUsages { get; set; }
    public bool RandomSerialNumber { get; set; }
}
