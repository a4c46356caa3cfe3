/*
 * Describes the device making the current call: its id, registration authority, alias and status,
 * and the status of its registration agent. The audit date, due date and audit status are
 * nullable, so they may be absent.
 */
using System;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Devices
{
    public class CurrentDeviceModel
    {
        public Guid Id { get; set; }

        public Guid RegistrationAuthorityId { get; set; }

        public string Alias { get; set; }

        public DeviceStatus Status { get; set; }

        public DateTimeOffset? AuditDate { get; set; }

        public DateTimeOffset? AuditDueDate { get; set; }

        public DeviceAuditStatus? AuditStatus { get; set; }
        public RegistrationAgentStatus RegistrationAgentStatus { get; set; }
    }
}
