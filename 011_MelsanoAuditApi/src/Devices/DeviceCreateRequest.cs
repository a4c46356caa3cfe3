/*
 * Adds the required vendor and product identifiers to the base fields, each limited to 10
 * characters; the update request does not carry them.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Devices
{
    public class DeviceCreateRequest : DeviceBaseRequest
    {
        [Required]
        [MaxLength(10)]
        public string? VendorId { get; set; }

        [Required]
        [MaxLength(10)]
        public string? ProductId { get; set; }
    }
}
