/*
 * Plain webhook settings: endpoint, authentication type, secret and an enabled flag, without the
 * accept-on-error flag.
 */
namespace Melsano.TelreTo.Api {
    public class WebhookSettingsModel {

        public WebhookAuthenticationTypes AuthType { get; set; }
        public string Url { get; set; }
        public string Secret { get; set; }
        public bool Enabled { get; set; }

    }

}
