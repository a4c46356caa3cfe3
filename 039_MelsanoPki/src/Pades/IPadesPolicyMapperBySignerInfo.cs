/*
 * Chooses the PAdES policy specification from a signer info instead of a certificate.
 */
namespace Melsano.Pki.Pades {
    public interface IPadesPolicyMapperBySignerInfo {
        PadesPolicySpec GetPolicy(PadesSignerInfo signerInfo);
    }
}
