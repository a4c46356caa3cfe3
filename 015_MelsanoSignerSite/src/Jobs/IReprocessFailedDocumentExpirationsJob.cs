/*
 * Hangfire job contract that takes one string blob key and has no attributes of its own.
 */
using Hangfire;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Jobs;

public interface IReprocessFailedDocumentExpirationsJob
{
    Task RunAsync(string blobKey, IJobCancellationToken jct);
}
