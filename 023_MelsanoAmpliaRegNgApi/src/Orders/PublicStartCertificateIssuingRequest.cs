/*
 * Public variant of the abstract issuing request that adds a required session State.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PublicStartCertificateIssuingRequest: StartCertificateIssuingRequest
    {
        [Required]
        public string State { get; set; }
    }
}
