using Melsano.WebPki.CommonApi;

namespace Melsano.WebPki.MobileSdk.Models
{
    /// <summary>
    /// The app's ImportCertificate command request: the issued certificate and the id of the key generated for it.
    /// </summary>
    public class ImportCertificateRequest : ImportCertificateRequestBase
    {
    }
}
