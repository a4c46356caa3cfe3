/*
 * Reports a concluded signature: certificate thumbprint, order number and the signed hash bytes.
 */
namespace Melsano.Psc.Api.PendingSignatures
{
    public class PendingSignatureConcludedModel
    {
        public string CertificateThumbprint { get; set; }
        public string OrderNumber { get; set; }
        public byte[] SignedHash { get; set; }
    }
}
