/*
 * Outcome of a consent status lookup; only Status is required at construction, and the other
 * fields stay null unless the provider sets them.
 */
using System;

namespace Melsano.PgccService
{
	public class GetConsentStatusResult
	{
		public GetConsentStatusResult(ConsentStatus status)
		{
			Status = status;
		}

		public ConsentStatus Status { get; set; }

		public DateTimeOffset? RequestedAt { get; set; }

		public string Id { get; set; }

		public DateTimeOffset? ExpiresAt { get; set; }
	}
}
