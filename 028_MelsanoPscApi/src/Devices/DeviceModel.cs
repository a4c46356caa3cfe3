/*
 * Returns a stored device: Guid id, platform details, name, the friendly name that
 * DeviceUpdateData carries, last use time, and the last certificate used with a nullable date of
 * that use.
 */
using System;

namespace Melsano.Psc.Api.Devices
{
    public class DeviceModel
    {
        public Guid Id { get; set; }
        public string Platform { get; set; }
        public string PlatformVersion { get; set; }
        public string PlatformDeviceId { get; set; }
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public DateTimeOffset LastUsedDate { get; set; }
        public string LastCertificateUsed { get; set; }
        public DateTimeOffset? LastCertificateUseDate { get; set; }
    }
}
