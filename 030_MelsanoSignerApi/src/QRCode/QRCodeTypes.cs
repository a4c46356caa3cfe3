namespace Melsano.Signer.Api.QRCode
{
    /// <summary>
    /// Values start at 1, making PublicSignatureV2 4; zero is no type.
    /// </summary>
    public enum QRCodeTypes
    {
        PublicSignature = 1,
        Signature,
        Access,
        PublicSignatureV2,
        // A signer QR whose URL the mobile app keeps as its favourite signer.
        POSTReport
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
