/*
 * Names two cloud certificate sources, TrustServices 0 and Cloudhub 1; the trailing comma adds no
 * member.
 */
namespace Melsano.Signer.Site.Business.CloudCertificates;

public enum CloudCertificateSources
{
    TrustServices,
    Cloudhub,
}
