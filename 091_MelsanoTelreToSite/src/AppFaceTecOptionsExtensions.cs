/*
 * Treats FaceTec options as enabled only when not disabled and IsConfigured returns true;
 * IsConfigured is skipped when disabled.
 */
using Melsano.FaceTec.Client;
using Melsano.TelreTo.Site.Classes.FaceTec;

namespace Melsano.TelreTo.Site
{
    public static class AppFaceTecOptionsExtensions
    {
        public static bool IsEnabled(this FaceTecOptions options)
        {
            return !options.Disabled && options.IsConfigured();
        }
    }
}
