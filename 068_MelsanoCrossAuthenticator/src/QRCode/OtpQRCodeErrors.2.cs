/*
 * Codes for the different failures when reading an OTP QR code URI.
 */
namespace Melsano.CrossAuthenticator.QRCode
{
    public enum OtpQRCodeErrors
    {
        Unknown = 0,
        BadUri = 1,
        BadScheme = 2,
        MissingParameter = 3,
        MismatchParameters = 4,
        UnknownType = 5
    }
}
