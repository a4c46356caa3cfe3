using Hangfire;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Jobs
{
	/// <summary>
	/// Exposes method to schedule cleanup of obsoleted blobs in blob storage.
	/// </summary>
	public interface ICleanupBlobStoragesJob
	{
		/// <summary>Cleans up obsoleted blobs in blob storage and inserts missing ones.</summary>
		[DisableConcurrentExecution(1)]
		Task RunAsync(IJobCancellationToken jct);
	}
}
