/*
 * Job on the low queue that creates contacts for a list of participant ids, given the current
 * agent id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    [Queue("low")]
    public interface ICreateContactJob
    {
        Task RunAsync(Guid currentAgentId, List<Guid> participantsIds, IJobCancellationToken ct);
    }
}
