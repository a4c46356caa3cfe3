/*
 * Carries one settable license key string, with no defaults or validation.
 */
namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class IronPdfConfig
    {
        public string LicenseKey { get; set; }
    }
}
