using Melsano.AmpliaRegNg.Site.Configuration;

namespace Melsano.AmpliaRegNg.Site
{
    public static class SafConfigExtensions
    {
        public static bool IsConfigured(this SafConfig config)
        {
            // Needs the endpoint plus a certificate, given either inline or as a path; either one
            // is enough.
            return !string.IsNullOrEmpty(config.Endpoint) && (!string.IsNullOrEmpty(config.PfxContent) || !string.IsNullOrEmpty(config.PfxPath));
        }
    }
}
