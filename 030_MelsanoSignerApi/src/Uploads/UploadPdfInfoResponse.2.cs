/*
 * Reports whether an uploaded PDF contains signature fields.
 */
namespace Melsano.Signer.Api.Uploads
{
    public class UploadPdfInfoResponse
    {
        public bool HasSignatureFields { get; set; }
    }
}
