using System;

namespace FendaVan.Servicos.Api.Blockchain
{
    /// <summary>
    /// Blockchain Peer details
    /// </summary>
    public class BlockchainPeerModel : BlockchainPeerSummary
    {
        /// <summary>
        /// ID of the signing certificate associated to the peer
        /// </summary>
        public Guid? SigningCertificateId { get; set; }

        /// <summary>
        /// ID of the SSL Server Certificate associated to the peer
        /// </summary>
        public Guid? SslCertificateId { get; set; }

        /// <summary>
        /// ID of the Client Certificate associated to the peer
        /// </summary>
        public Guid? ClientCertificateId { get; set; }

        /// <summary>
        /// ID of the BStamper Application associated with the peer
        /// </summary>
        public Guid? BStamperApplicationId { get; set; }

        /// <summary>
        /// ID of the BStamper Key associated with the peer
        /// </summary>
        public Guid? BStamperApplicationKeyId { get; set; }
    }
}
