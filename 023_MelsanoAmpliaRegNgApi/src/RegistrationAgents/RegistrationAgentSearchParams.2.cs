/*
 * Paginated filters for listing registration agents by name, identifier, service place, date
 * range, status, issue type and fraud prevention flag. Every member is nullable, so any filter can
 * be left unset.
 */
using Melsano.Spa.Api;
using System;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
    public class RegistrationAgentSearchParams : PaginatedSearchParams
    {
        public string Name { get; set; }

        public string Identifier { get; set; }

        public Guid? ServicePlaceId { get; set; }

        public DateTimeOffset? StartDate { get; set; }

        public DateTimeOffset? EndDate { get; set; }

        public RegistrationAgentStatus? Status { get; set; }

        public IssueTypes? IssueType { get; set; }

        public bool? FraudPrevention { get; set; }
    }
}
