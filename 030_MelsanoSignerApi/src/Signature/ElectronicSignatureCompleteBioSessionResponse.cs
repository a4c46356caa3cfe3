/*
 * Holds the result of completing a biometric session: a success flag, the selfie bytes and their
 * content type.
 */
namespace Melsano.Signer.Api.Signature
{
    public class ElectronicSignatureCompleteBioSessionResponse
    {
        public bool Success { get; set; }

        public byte[] SelfieImage { get; set; }

        public string SelfieContentType { get; set; }
    }
}
