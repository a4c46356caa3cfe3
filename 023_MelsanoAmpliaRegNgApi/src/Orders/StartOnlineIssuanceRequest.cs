/*
 * Online issuance start request: a required session State, CSR and holder certificate bytes, a
 * private key id capped at 200 characters, and an optional SuccessOtpState.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartOnlineIssuanceRequest
    {
        [Required]
        public string State { get; set; }
        [Required]
        public string Csr { get; set; }
        [MaxLength(200)]
        public string PrivateKeyId { get; set; }
        [Required]
        public byte[] HolderCertificate { get; set; }

        public string SuccessOtpState { get; set; }
    }
}
