/*
 * Raised when the scanned text is not an absolute URI at all.
 */
namespace Melsano.Amplia.Api.QRCodes
{
    public class UnrecognizedQRCodeException : QRCodeParseException
    {
        public UnrecognizedQRCodeException(string message) : base(message) { }
    }
}
