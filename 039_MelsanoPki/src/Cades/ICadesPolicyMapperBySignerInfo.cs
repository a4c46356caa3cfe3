/*
 * Chooses the CAdES policy specification from a signer info instead of a certificate.
 */
namespace Melsano.Pki.Cades {
    public interface ICadesPolicyMapperBySignerInfo {
        CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo);
    }
}
