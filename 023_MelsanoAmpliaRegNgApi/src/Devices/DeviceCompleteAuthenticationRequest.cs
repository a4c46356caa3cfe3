/*
 * Carries the state string, certificate bytes and signature bytes that finish device
 * authentication. On byte arrays, Required only rejects null, so an empty array passes.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceCompleteAuthenticationRequest
    {
        [Required]
        public string State { get; set; }

        [Required]
        public byte[] Certificate { get; set; }

        [Required]
        public byte[] Signature { get; set; }
    }
}
