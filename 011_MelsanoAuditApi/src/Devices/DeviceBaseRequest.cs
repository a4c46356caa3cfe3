/*
 * Fields shared by the device create and update requests: a required Name of at most 200
 * characters, and an optional type.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Audit.Api.Devices
{
    public class DeviceBaseRequest
    {
        [Required]
        [MaxLength(200)]
        public string? Name { get; set; }

        public DeviceTypes? Type { get; set; }
    }
}
