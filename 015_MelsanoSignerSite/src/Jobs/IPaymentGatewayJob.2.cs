/*
 * Declares Hangfire jobs that poll, fetch, charge and confirm payment-gateway invoices and retry
 * their generation.
 */
using Hangfire;
using Melsano.Signer.Api;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Jobs
{
    public interface IPaymentGatewayJob
    {
        /// <summary>
        /// Never retried, and the zero-second lock timeout makes an overlapping run fail at once
        /// instead of waiting.
        /// </summary>
        [AutomaticRetry(Attempts = 0)]
        [DisableConcurrentExecution(timeoutInSeconds: 0)]
        Task RunCheckGatewayInvoice(IJobCancellationToken jct);
        /// <summary>
        /// Hangfire keys this lock by type and method name, so charges for different invoice ids
        /// also run one at a time, each waiting up to 60 seconds.
        /// </summary>
        [DisableConcurrentExecution(timeoutInSeconds: 60)]
        Task RunChargeInvoiceOrNotify(int invoiceId, IJobCancellationToken jct);
        Task RunFetchGatewayInvoice(Guid gatewayInvoiceId, IJobCancellationToken jct);
        [DisableConcurrentExecution(timeoutInSeconds: 20)]
        Task RunFetchInvoiceAndConfirmPaymentAsync(PaymentGatewayTypes type, string gatewayInvoiceKey, IJobCancellationToken jct);
        Task RunRetryGenerateGatewayInvoicesAsync(List<int> ids, IJobCancellationToken jct);
    }
}
