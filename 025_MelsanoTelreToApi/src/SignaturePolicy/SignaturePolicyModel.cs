/*
 * Extends a policy summary with summaries of its security context, timestamp plan and underlying
 * policy, where the data class holds string ids.
 */
using Melsano.TelreTo.Api.SecurityContext;

namespace Melsano.TelreTo.Api.SignaturePolicy
{
	public class SignaturePolicyModel : SignaturePolicySummary
	{
		public SecurityContextSummary SecurityContext { get; set; }
		public Api.TimestampPlan.TimestampPlanSummary TimestampPlan { get; set; }
		public SignaturePolicySummary UnderlyingPolicy { get; set; }
	}
}
