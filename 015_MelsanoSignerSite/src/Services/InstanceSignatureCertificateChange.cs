/*
 * Holds one instance signature certificate change: its kind, agent name, date, audited certificate
 * details and an optional signature mode.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Services
{
    public class InstanceSignatureCertificateChange
    {
        public InstanceSignatureCertificateChangeKinds Kind { get; set; }

        public string AgentName { get; set; }

        public DateTimeOffset Date { get; set; }

        public InstanceSignatureCertificateAuditInfo Certificate { get; set; }

        /// <summary>
        /// Nullable, so a change can be recorded without any mode.
        /// </summary>
        public ElectronicSignatureModes? Mode { get; set; }
    }
}
