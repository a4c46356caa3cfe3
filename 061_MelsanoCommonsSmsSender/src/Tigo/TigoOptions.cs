/*
 * Settings for one Tigo instance: endpoint and API key.
 */
namespace Melsano.Commons.SmsSender.Tigo
{
    public class TigoOptions
    {
        public string Endpoint { get; set; }
        public string ApiKey { get; set; }
    }
}
