/*
 * Payment gateway jobs with different concurrency rules. The gateway check runs without retry and
 * fails at once if it overlaps another run. The charge job and the confirm job wait up to 60 and
 * 20 seconds, respectively, for a concurrent run's lock. The remaining methods carry no
 * attributes.
 */
using Hangfire;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Jobs;

public interface IPaymentGatewayJob
{
    [AutomaticRetry(Attempts = 0)]
    [DisableConcurrentExecution(timeoutInSeconds: 0)]
    Task RunCheckGatewayInvoice(IJobCancellationToken jct);
    [DisableConcurrentExecution(60)]
    Task RunChargeInvoiceOrNotify(int invoiceId, IJobCancellationToken jct);
    Task RunFetchGatewayInvoice(Guid gatewayInvoiceId, IJobCancellationToken jct);
    [DisableConcurrentExecution(20)]
    Task RunFetchInvoiceAndConfirmPaymentAsync(PaymentGatewayTypes type, string gatewayInvoiceKey, IJobCancellationToken jct);
    Task RunRetryGenerateGatewayInvoicesAsync(List<int> ids, IJobCancellationToken jct);
}
