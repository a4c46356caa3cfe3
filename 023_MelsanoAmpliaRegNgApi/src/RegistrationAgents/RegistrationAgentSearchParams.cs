/*
 * Paginated agent search filters. Every filter is a reference or nullable type, so each can be
 * absent, and Status takes a list of statuses.
 */
using Melsano.Spa.Api;
using System;
using System.Collections.Generic;

namespace Melsano.AmpliaRegNg.Api.RegistrationAgents
{
	public class RegistrationAgentSearchParams : PaginatedSearchParams
	{
		public string Name { get; set; }
		public string Identifier { get; set; }
		public Guid? ServicePlaceId { get; set; }
		public DateTimeOffset? StartDate { get; set; }
		public DateTimeOffset? EndDate { get; set; }
		public List<RegistrationAgentStatus> Status { get; set; }
		public IssueTypes? IssueType { get; set; }
		public bool? FraudPrevention { get; set; }
	}
}
