/*
 * Settings for one SmsToken instance: base endpoint and API key.
 */
namespace Melsano.Commons.SmsSender.SmsToken
{
    public class SmsTokenOptions
    {
        public string Endpoint { get; set; }
        public string Key { get; set; }
    }
}
