using System;

namespace FendaVan.Servicos.Api.Blockchain
{
    /// <summary>
    /// Summary of detail about a peer
    /// </summary>
    public class BlockchainPeerSummary
    {
        /// <summary>
        /// Peer's identifier
        /// </summary>
        public Guid Id { get; set; }


        /// <summary>
        /// API endpoint the Peer is bound to
        /// </summary>
        public Guid? SubscriptionId { get; set; }


        /// <summary>
        /// When was the peer enrolled for PKI Admin approval
        /// </summary>
        public DateTimeOffset DateEnrolled { get; set; }


        /// <summary>
        /// Was the peer approved by a PKI Admin
        /// </summary>
        public bool IsAuthorized { get; set; }


        /// <summary>
        /// Peer's service domain
        /// </summary>
        public string Domain { get; set; }


        /// <summary>
        /// The IP address associatted to the peer
        /// </summary>
        public string IPAddress { get; set; }
    }
}
