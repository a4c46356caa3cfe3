/*
 * Hangfire job contract that takes one document id and carries no queue or retry attributes of its
 * own.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    public interface INotarizeJob
    {
        Task RunAsync(Guid docId, IJobCancellationToken ct);
    }
}
