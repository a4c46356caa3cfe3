/*
 * Carries the name for a timestamp plan.
 */
namespace Melsano.TelreTo.Api.TimestampPlan
{
	public class TimestampPlanData
	{
		public string Name { get; set; }
	}
}
