/*
 * Enumerates QR code kinds, numbered from 1, and error kinds, whose default 0 is Unknown.
 */
namespace Melsano.Signer.Api.QRCode
{
    public enum QRCodeTypes
    {
        PublicSignature = 1,
        Signature,
        Access,
        PublicSignatureV2
    }

    public enum QRCodeErrors
    {
        Unknown = 0,
        BadUri,
        BadScheme,
		UnknownAction,
		BadQueryParameter
    }
}
