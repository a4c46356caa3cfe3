/*
 * Carries two byte arrays, SignedHash and Signature, with no further logic.
 */
namespace Melsano.Signer.Site.Classes.Dto
{
    public class CscSignedHashDto
    {
        public byte[] SignedHash { get; set; } = default!;
        public byte[] Signature { get; set; } = default!;
    }
}
