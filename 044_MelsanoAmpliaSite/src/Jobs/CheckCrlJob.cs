/*
 * Marked obsolete; when run it only deletes the recurring Hangfire job named CheckCrl:{caId}, if
 * present, and returns.
 */
using System;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Amplia.Site.Services;

namespace Melsano.Amplia.Site.Jobs {
	public class CheckCrlJob : ICheckCrlJob
	{

		[Obsolete]
		public Task RunAsync(Guid caId, IJobCancellationToken jct) {
			RecurringJob.RemoveIfExists($"CheckCrl:{caId}");
			return Task.CompletedTask;
		}

	}

}
