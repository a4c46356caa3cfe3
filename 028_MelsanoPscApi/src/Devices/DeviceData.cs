/*
 * Describes the device sent with login or registration: name, platform, platform version and
 * platform device id, all four required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Devices
{
    public class DeviceData
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public string Platform { get; set; }

        [Required]
        public string PlatformVersion { get; set; }

        [Required]
        public string PlatformDeviceId { get; set; }
    }
}
