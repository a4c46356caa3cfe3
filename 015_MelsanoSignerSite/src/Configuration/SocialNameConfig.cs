/*
 * A single switch that turns social name support on.
 */
namespace Melsano.Signer.Site.Configuration
{
    public class SocialNameConfig
    {
        public bool Enabled { get; set; }        
    }
}
