/*
 * Request with a required non-empty State and raw signature bytes. Optional machine name and user
 * name are capped at 15 and 32 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class CompleteCertificateIssuingRequest {
        [Required]
        public string State { get; set; }
        [MaxLength(15)]
        public string MachineName { get; set; }
        [MaxLength(32)]
        public string MachineUserName { get; set; }
        public byte[] Signature { get; set; }
    }
}
