/*
 * Hangfire job contract for batch electronic signature runs, routed to the critical queue.
 */
using System;
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    [Queue("critical")]
    public interface IBatchElectronicSignatureJob
    {
        Task RunAsync(Guid batchId, IJobCancellationToken ct);
    }
}
