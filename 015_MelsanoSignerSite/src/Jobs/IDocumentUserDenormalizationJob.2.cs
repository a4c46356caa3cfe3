/*
 * Denormalization run on the low queue, retried up to three times, which fails immediately if
 * another run holds the lock.
 */
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    public interface IDocumentUserDenormalizationJob
    {
        [AutomaticRetry(Attempts = 3)]
        [DisableConcurrentExecution(0)]
        [Queue("low")]
        Task RunAsync(IJobCancellationToken jct);
    }
}
