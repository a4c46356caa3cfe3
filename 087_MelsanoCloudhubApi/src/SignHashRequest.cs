/*
 * Request to sign a precomputed hash within a session. The digest can be named or given by OID,
 * with an optional certificate alias.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Cloudhub.Api
{
    public class SignHashRequest
    {
        [Required]
        public string Session { get; set; }
        [Required]
        public byte[] Hash { get; set; }
        /// <summary>
        /// Neither the digest name nor the OID carries a Required annotation.
        /// </summary>
        public string? DigestAlgorithm { get; set; }
        public string? DigestAlgorithmOid { get; set; }
        public string? CertificateAlias { get; set; }
    }
}
