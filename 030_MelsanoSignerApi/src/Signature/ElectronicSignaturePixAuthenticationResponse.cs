/*
 * Returns the text to be shown as a Pix QR code.
 */
namespace Melsano.Signer.Api.Signature
{
    public class ElectronicSignaturePixAuthenticationResponse
    {
        public string QrCodeText { get; set; }
    }
}
