/*
 * Basic-auth account and password for the Zenvia provider, plus an optional endpoint override.
 */
namespace Melsano.Commons.Sms.Providers
{
    public class ZenviaOptions
    {
        public string Account { get; set; }

        public string Password { get; set; }

        public string Endpoint { get; set; }
    }
}
