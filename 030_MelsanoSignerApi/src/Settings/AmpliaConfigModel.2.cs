/*
 * Two settings flags, IsConfigured and EnableAttributeCertificate, each false unless set.
 */
namespace Melsano.Signer.Api.Settings {
    public class AmpliaConfigModel {
        public bool IsConfigured { get; set; }
        public bool EnableAttributeCertificate { get; set; }
    }
}
