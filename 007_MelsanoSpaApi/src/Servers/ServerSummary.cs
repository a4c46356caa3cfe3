/*
 * Summarizes one server: identity, name, start time, last heartbeat, a health flag and a
 * FailedHealthCheck string.
 */
using System;

namespace Melsano.Spa.Api.Servers
{
    public class ServerSummary
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset StartDate { get; set; }
        public DateTimeOffset LastHeartbeat { get; set; }
        public bool IsHealthy { get; set; }
        public string FailedHealthCheck { get; set; }
    }
}
