/*
 * The create request adds the certificate format, which the base request omits.
 */
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeCreateRequest : CertificateTypeBaseRequest
    {
        public CertificateFormats Format { get; set; }
    }
}
