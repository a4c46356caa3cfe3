/*
 * Plain settings holder for file validation: endpoint, authentication type, secret and two flags,
 * with no logic of its own.
 */
namespace Melsano.TelreTo.Api {
    public class FileValidationSettingsModel {

        public WebhookAuthenticationTypes AuthType { get; set; }
        public string Url { get; set; }
        public string Secret { get; set; }
        public bool AcceptOnError { get; set; }
        public bool Enabled { get; set; }

    }

}
