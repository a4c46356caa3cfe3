/*
 * Base device listing: the ids of the device, its registration authority and agent, an optional
 * service place, alias, status, creation date, a nullable certificate import date and the action
 * permissions.
 */
using System;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class DeviceSummary
    {
        public Guid Id { get; set; }
        public Guid RegistrationAuthorityId { get; set; }
        public Guid RegistrationAgentId { get; set; }
        public Guid? ServicePlaceId { get; set; }
        public string Alias { get; set; }
        public DeviceStatus Status { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public DateTimeOffset? CertificateImportDate { get; set; }
        public DeviceActionPermissions Permissions { get; set; }
    }
}
