/*
 * Carries a dashboard summary of one biometric session: its identifiers, the interaction method
 * and session type, when it was created, started and ended, and whether it succeeded.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard {
	public class BioSessionSummaryModel {
		public Guid Id { get; set; }
		public Guid SubscriptionId { get; set; }
		public string SubjectIdentifier { get; set; }

		public BioSessionInteractionMethods InteractionMethod { get; set; }
		public BioSessionTypes SessionType { get; set; }
		public DateTimeOffset DateCreated { get; set; }
		/// <summary>
		/// Start and end times are nullable, unlike the creation time.
		/// </summary>
		public DateTimeOffset? DateStarted { get; set; }
		public DateTimeOffset? DateEnded { get; set; }
		public Boolean Success { get; set; }
	}
}
