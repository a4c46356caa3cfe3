/*
 * Hangfire job contract that takes a document id and a cancellation token.
 */
using System;
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    public interface INotarizeJob
    {
        Task RunAsync(Guid docId, IJobCancellationToken ct);
    }
}
