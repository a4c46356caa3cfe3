/*
 * QR code input: an optional flag, a format, and bytes that Newtonsoft writes as a Base64 string.
 */
using Melsano.SerproClient.Api.Result;
using Newtonsoft.Json;

namespace Melsano.SerproClient.Api.Validation
{
    public class QRCodeValidation
    {
        public bool? Essencial { get; set; }
        public QRCodeValidationFormat Formato { get; set; }
        public byte[] Base64 { get; set; }
    }
}
