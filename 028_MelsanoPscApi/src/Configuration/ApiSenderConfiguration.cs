/*
 * Holds an authentication type, a URL and a token as plain settings, with no validation.
 */
namespace Melsano.Psc.Api.Configuration
{
    public class ApiSenderConfiguration
    {
        public ApiAuthenticationTypes AuthType { get; set; }

        public string Url { get; set; }
        
        public string Token { get; set; }
    }
}
