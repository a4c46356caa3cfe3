/*
 * Carries only an access token string from a client authentication call.
 */
namespace Melsano.AmpliaRegNg.Site.Services.NorletraPSBio
{
    public class ClientAuthenticationResponse
    {
        public string AccessToken { get; set; }
    }
}
