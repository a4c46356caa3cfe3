namespace FendaVan.Servicos.Api.Blockchain
{
    /// <summary>
    /// Peer certificates
    /// </summary>
    public class BlockchainPeerCertificates
    {
        /// <summary>
        /// If the Peer was already authorized of will be acquired.
        /// </summary>
        public bool IsAuthorized { get; set; }

        /// <summary>
        /// Peer's signing certificate
        /// </summary>
        /// <remarks>
        /// PEM-encoded string
        /// </remarks>
        public string SigningCertificate { get; set; }

        /// <summary>
        /// Peer's SSL server certificate
        /// </summary>
        /// <remarks>
        /// PEM-encoded string
        /// </remarks>
        public string SslCertificate { get; set; }

        /// <summary>
        /// Peer's Root-CA certificate
        /// </summary>
        /// <remarks>
        /// PEM-encoded string
        /// This is a certificate that only exist for a particular peer (Has nothing to do with other peers root cAs)
        /// </remarks>
        public string ClientCertificate { get; set; }

        /// <summary>
        /// Peer's Root Certificate Authority certificate
        /// </summary>
        /// <remarks>
        /// PEM-encoded string
        /// </remarks>
        public string RootCACertificate { get; set; }

        /// <summary>
        /// Admin Certificate
        /// </summary>
        /// <remarks>
        /// PEM-encoded string
        /// </remarks>
        public string AdminCertificate { get; set; }

        /// <summary>
        /// Intermediate certificate
        /// </summary>
        /// <remarks>
        /// PEM-encoded string
        /// </remarks>
        public string IntermediateCACertificate { get; set; }

    }
}
