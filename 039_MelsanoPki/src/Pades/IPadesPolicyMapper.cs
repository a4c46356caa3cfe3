/*
 * Maps a signer certificate to the PAdES policy specification to apply.
 */
namespace Melsano.Pki.Pades {
    public interface IPadesPolicyMapper {
        PadesPolicySpec GetPolicy(PKCertificate certificate);
    }
}
