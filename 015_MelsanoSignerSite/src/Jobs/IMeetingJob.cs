/*
 * Single Hangfire method that takes a Guid id and a nullable int iteration.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IMeetingJob
{
    Task RunUpdateMeetingAsync(Guid id, int? iteration, IJobCancellationToken ct);
}
