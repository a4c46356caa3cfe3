using System;

namespace Melsano.Amplia.Api.Crls
{
    /// <summary>
    /// Model for a CRL.
    /// </summary>
    public class CrlModel
    {
        /// <summary>
        /// Unique identifier within the system.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Identifier for the Certificate Authority to which the CRL belongs.
        /// </summary>
        public Guid CAId { get; set; }

        /// <summary>
        /// The issuer unique number for the CRL.
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// The date the CRL was issued at the CA.
        /// </summary>
        public DateTimeOffset DateIssued { get; set; }

        /// <summary>
        /// The date the CRL expires.
        /// </summary>
        public DateTimeOffset DateExpires { get; set; }

        /// <summary>
        /// Number of certificates revoked in this CRL
        /// </summary>
        public int RevokedCount { get; set; }
    }
}
