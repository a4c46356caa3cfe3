/*
 * Options holding a single Disabled flag for SMS, which is false unless configured.
 */
namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class AppSmsOptions
    {
        public bool Disabled { get; set; }
    }
}
