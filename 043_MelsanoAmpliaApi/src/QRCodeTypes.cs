/*
 * One QR code type, numbered 1; default 0 matches none.
 */
namespace Melsano.Amplia.Api
{
    public enum QRCodeTypes
    {
        CertificateIssue = 1
    }
}
