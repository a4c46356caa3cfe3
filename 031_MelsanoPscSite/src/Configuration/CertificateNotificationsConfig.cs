/*
 * Holds the batch size for certificate expiration checks, 1000 by default.
 */
namespace Melsano.Psc.Site.Configuration
{
    public class CertificateNotificationsConfig
    {
        public int ExpirationCheckBatchSize { get; set; } = 1000;
    }
}
