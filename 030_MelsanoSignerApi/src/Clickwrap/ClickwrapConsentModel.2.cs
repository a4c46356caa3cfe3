/*
 * Carries the version string of the clickwrap terms a consent refers to.
 */
namespace Melsano.Signer.Api.Clickwrap
{
    public class ClickwrapConsentModel
    {
        public string Version { get; set; }
    }
}
