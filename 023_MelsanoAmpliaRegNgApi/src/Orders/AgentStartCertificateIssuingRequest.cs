/*
 * Agent variant of the abstract issuing request that adds a required session State to its CSR and
 * device fields.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class AgentStartCertificateIssuingRequest : StartCertificateIssuingRequest
    {
        [Required]
        public string State { get; set; }
    }
}
