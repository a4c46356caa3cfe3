/*
 * Hangfire job that reprocesses failed document expirations identified by a blob key.
 */
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
	public interface IReprocessFailedDocumentExpirationsJob
	{
		Task RunAsync(string blobKey, IJobCancellationToken jct);
	}
}
