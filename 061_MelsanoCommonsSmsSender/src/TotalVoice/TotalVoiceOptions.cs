/*
 * Settings for one TotalVoice instance: access token and endpoint.
 */
namespace Melsano.Commons.SmsSender.TotalVoice
{
    public class TotalVoiceOptions
    {
        public string AccessToken { get; set; }
        public string Endpoint { get; set; }
    }
}
