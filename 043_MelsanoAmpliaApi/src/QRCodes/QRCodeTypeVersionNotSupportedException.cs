/*
 * Raised when a recognized QR code type carries a version that has no reader; QRCodeType and
 * Version record both values.
 */
namespace Melsano.Amplia.Api.QRCodes
{
    public class QRCodeTypeVersionNotSupportedException : QRCodeParseException
    {
        public QRCodeTypes QRCodeType { get; private set; }
        public int Version { get; private set; }

        public QRCodeTypeVersionNotSupportedException(string message, QRCodeTypes codeType, int version) : base(message)
        {
            this.QRCodeType = codeType;
            this.Version = version;
        }
    }
}
