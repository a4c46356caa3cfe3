/*
 * Meeting update job keyed by id, with an optional iteration number.
 */
using System;
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    public interface IMeetingJob
    {
        Task RunUpdateMeetingAsync(Guid id, int? iteration, IJobCancellationToken ct);
    }
}
