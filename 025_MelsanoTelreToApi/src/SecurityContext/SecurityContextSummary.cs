/*
 * Identifies a security context by id and name, with an optional subscription id and its type.
 */
using System;

namespace Melsano.TelreTo.Api.SecurityContext
{
	public class SecurityContextSummary
	{
		public Guid Id { get; set; }
		public Guid? SubscriptionId { get; set; }
		public string Name { get; set; }
		public SecurityContextTypes Type { get; set; }
	}
}
