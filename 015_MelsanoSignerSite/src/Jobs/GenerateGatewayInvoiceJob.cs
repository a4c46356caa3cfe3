/*
 * Hangfire job that emits a gateway invoice for one invoice id by calling
 * InvoiceService.EmitGatewayInvoiceAsync inside BaseJob.RunAsync.
 */
using Hangfire;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs;

public class GenerateGatewayInvoiceJob : BaseJob, IGenerateGatewayInvoiceJob
{
    private InvoiceService invoiceService;

    public GenerateGatewayInvoiceJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, InvoiceService invoiceService)
        : base(loggerFactory, executionLocator)
    {
        this.invoiceService = invoiceService;
    }

    public async Task RunAsync(int invoiceId, IJobCancellationToken ct)
    {
        // The invoice id is used as the run label, and the wrapper's token is passed to the
        // service call.
        await base.RunAsync($"{invoiceId}", ct, c => invoiceService.EmitGatewayInvoiceAsync(invoiceId, c), true);
    }
}
