/*
 * Adds nothing to the timestamp plan summary; all its members are inherited unchanged.
 */
namespace Melsano.TelreTo.Api.TimestampPlan
{
	public class TimestampPlanModel : TimestampPlanSummary
	{
	}
}
