/*
 * Hangfire job given a tcn and order id; it carries no concurrency lock.
 */
using Hangfire;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public interface INorletraPSBioCancelTcnJob
{
    public Task RunAsync(
        string tcn,
        Guid orderId,
        IJobCancellationToken jct);
}
