/*
 * Request to sign the online-issuance agreement: the session State and the holder certificate
 * signature bytes, both required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class SignOnlineIssuanceAgreementRequest
    {
        [Required]
        public string State { get; set; }

        [Required]
        public byte[] HolderCertificateSignature { get; set; }
    }
}
