/*
 * Base of QR parsing errors; it is a FormatException and is what TryParse catches.
 */
using System;

namespace Melsano.Amplia.Api.QRCodes
{
    public class QRCodeParseException : FormatException
    {
        public QRCodeParseException(string message) : base(message) { }
    }
}
