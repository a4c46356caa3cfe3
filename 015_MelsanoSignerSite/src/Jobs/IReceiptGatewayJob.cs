/*
 * Receipt jobs, neither of them retried; only the parameterless check also fails at once if
 * another instance already holds its lock.
 */
using Hangfire;

namespace Melsano.Signer.Site.Jobs;

public interface IReceiptGatewayJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunCheckReceipts(IJobCancellationToken jct);
    [AutomaticRetry(Attempts = 0)]
    Task RunIssueReceipt(int invoiceId, IJobCancellationToken jct);
}
