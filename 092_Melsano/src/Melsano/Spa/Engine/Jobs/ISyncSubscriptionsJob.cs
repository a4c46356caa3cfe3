using Hangfire;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Jobs
{
	/// <summary>
	/// Exposes method to synchronize subscription entity in database with its parent subscription.
	/// </summary>
	public interface ISyncSubscriptionsJob
	{
		/// <summary>Synchronizes subscription entity in database with its parent subscription.</summary>
		[DisableConcurrentExecution(60 * 5)]
		Task RunAsync(IJobCancellationToken ct);
	}
}
