/*
 * Holds one flag, Disabled, which defaults to false.
 */
namespace Melsano.Signer.Site.Configuration
{
    public class ContactConfig
    {
        public bool Disabled { get; set; } = false;
    }
}
