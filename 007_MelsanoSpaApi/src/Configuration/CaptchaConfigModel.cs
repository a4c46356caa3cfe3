/*
 * Captcha settings; Provider is nullable, so it can be left unset while Enabled and SiteKey are
 * given.
 */
namespace Melsano.Spa.Api.Configuration
{
    public class CaptchaConfigModel
    {
        public bool Enabled { get; set; }
        public CaptchaProviders? Provider { get; set; }
        public string SiteKey { get; set; }
    }
}
