/*
 * Raised when a QR code names an unhandled type; Type keeps the lowercased text.
 */
namespace Melsano.Amplia.Api.QRCodes
{
    public class BadQRCodeTypeException : QRCodeParseException
    {
        public string Type { get; private set; }

        public BadQRCodeTypeException(string message, string type) : base(message)
        {
            this.Type = type;
        }
    }
}
