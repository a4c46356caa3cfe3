using System;

namespace FendaVan.Servicos.Api.Blockchain
{
    /// <summary>
    /// Request that a peer maybe kept by the PKI Admin
    /// </summary>
    public class BlockchainPeerEnrollRequest
    {
        /// <summary>
        /// The service domain
        /// </summary>
        /// <remarks>
        /// For infra test purposes, if 'localhost' is sent as a domain, a random auto-generated IP address is given.
        /// The IP address is always determined automatically, never taking into account one given by the peer.
        /// </remarks>
        public string Domain { get; set; }

        /// <summary>
        /// The Certificate Signing Request (CSR) for the Peer's signing certificate
        /// </summary>
        public string SigningCertificateCsr { get; set; }

        /// <summary>
        /// The Certificate Signing Request (CSR) for the Peer's SSL server certificate
        /// </summary>
        public string SslCertificateCsr { get; set; }

        /// <summary>
        /// The Certificate Signing Request (CSR) for the Peer's Client certificate
        /// </summary>
        public string ClientCertificateCsr { get; set; }
    }


    /// <summary>
    /// Response to a <see cref="BlockchainPeerEnrollRequest"/>
    /// </summary>
    public class BlockchainPeerEnrollResponse
    {
        /// <summary>
        /// The ID of the enrolled peer (Which will awaits PKI Admin aproval)
        /// </summary>
        public Guid Id { get; set; }

    }
}
