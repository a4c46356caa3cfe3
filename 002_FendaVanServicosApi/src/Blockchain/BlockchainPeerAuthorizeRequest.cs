using System;

namespace FendaVan.Servicos.Api.Blockchain
{
    /// <summary>
    /// Request to authorize a peer binded to a subscription
    /// </summary>
    public class BlockchainPeerAuthorizeRequest
    {
        /// <summary>
        /// The ID of the subscription that will have its peer authorized
        /// </summary>
        public Guid SubscriptionId { get; set; }
    }
}
