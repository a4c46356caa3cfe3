/*
 * Workstation listing entry with its organization, name, first and last scan dates, and subject
 * and issuer display names.
 */
using System;

namespace Melsano.Audit.Api.Workstations
{
    public class WorkstationSummary
    {
        public Guid Id { get; set; }
        public Guid OrganizationId { get; set; }
        public string? Name { get; set; }
        public DateTimeOffset DateFirstScanned { get; set; }
        public DateTimeOffset DateLastScanned { get; set; }
        public string? SubjectDisplayName { get; set; }
        public string? IssuerDisplayName { get; set; }
    }
}
