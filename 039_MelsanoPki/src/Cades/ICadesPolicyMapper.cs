/*
 * Maps a signer certificate to the CAdES policy specification to apply.
 */
namespace Melsano.Pki.Cades {
    public interface ICadesPolicyMapper {
        CadesPolicySpec GetPolicy(PKCertificate certificate);
    }
}
