/*
 * Renames a device; it carries only a required FriendlyName.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Devices
{
    public class DeviceUpdateData
    {
        [Required]
        public string FriendlyName { get; set; }
    }
}
