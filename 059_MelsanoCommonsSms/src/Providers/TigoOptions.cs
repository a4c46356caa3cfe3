/*
 * Settings for the Tigo provider: an optional endpoint override and the API key.
 */
namespace Melsano.Commons.Sms.Providers
{
    public class TigoOptions
    {
        public string Endpoint { get; set; }
        public string ApiKey { get; set; }
    }
}
