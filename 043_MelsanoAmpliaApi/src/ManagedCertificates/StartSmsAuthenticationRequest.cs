/*
 * Request carrying only an app hash string, with no validation attribute.
 */
namespace Melsano.Amplia.Api.ManagedCertificates
{
    public class StartSmsAuthenticationRequest
    {
        public string AppHashString { get; set; }
    }
}
