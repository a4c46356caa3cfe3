/*
 * Pairs an X.509 certificate that carries a private key with the key id and the path of the key
 * file it was read from.
 */
using System.Security.Cryptography.X509Certificates;

namespace Melsano.WebPkiCore.Store
{
    public class AssociatedCertificate
    {

        public X509Certificate2 X509CertificateWithKey { get; set; }

        public string KeyId { get; set; }

        public string KeyFilePath { get; set; }

    }
}
