/*
 * Turns notarization on and lists the configured notary services.
 */
namespace Melsano.Signer.Site.Configuration
{
    public class NotarizeConfig
    {
        public bool Enabled { get; set; }

        public List<NotaryConfig> Notaries { get; set; }
    }
}
