/*
 * Hangfire job that refunds a charge by its id, retried up to three times.
 */
using System.Threading.Tasks;
using Hangfire;

namespace Melsano.Signer.Site.Jobs
{
    public interface IRefundPixPaymentJob
    {
        [AutomaticRetry(Attempts = 3)]
        Task RunAsync(string chargeId, IJobCancellationToken ct);
    }
}
