/*
 * Policy input: a name, a nullable type, and string ids of the underlying policy, security context
 * and timestamp plan.
 */
namespace Melsano.TelreTo.Api.SignaturePolicy
{
	public class SignaturePolicyData
	{
		public string Name { get; set; }
		public SignaturePolicyTypes? Type { get; set; }
		public string UnderlyingPolicyId { get; set; }
		public string SecurityContextId { get; set; }
		public string TimestampPlanId { get; set; }
	}
}
