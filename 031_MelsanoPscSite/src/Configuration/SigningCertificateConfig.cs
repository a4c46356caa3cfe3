/*
 * Describes where to find a signing certificate: a thumbprint in an X509 store (CurrentUser and My
 * by default), a PFX file path, or inline PFX content, plus a PFX password.
 */
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Psc.Site.Configuration
{
    public class SigningCertificateConfig
    {
        public StoreLocation X509StoreLocation { get; set; } = StoreLocation.CurrentUser;
        public StoreName X509StoreName { get; set; } = StoreName.My;

        public string Thumbprint { get; set; }

        public string PfxPath { get; set; }

        public string PfxContent { get; set; }
        public string PfxPassword { get; set; }
    }
}
