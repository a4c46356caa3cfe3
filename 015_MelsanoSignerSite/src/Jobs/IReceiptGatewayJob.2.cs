/*
 * Declares Hangfire jobs that check and issue receipts; neither is retried on failure, and the
 * check refuses to overlap with itself.
 */
using Hangfire;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Jobs
{
    public interface IReceiptGatewayJob
    {
        [AutomaticRetry(Attempts = 0)]
        [DisableConcurrentExecution(timeoutInSeconds: 0)]
        Task RunCheckReceipts(IJobCancellationToken jct);
        [AutomaticRetry(Attempts = 0)]
        Task RunIssueReceipt(int invoiceId, IJobCancellationToken jct);
    }
}
