/*
 * Describes one timestamp server: its URL, an authentication type, and fields for either a bearer
 * token or a username and password.
 */
namespace Melsano.Psc.Site.Configuration
{
    public class TimestamperConfig
    {
        public TimestamperAuthenticationTypes AuthenticationType { get; set; }
        public string Url { get; set; }
        public string BearerToken { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
