/*
 * Closes one invoice as a job keyed by its id. It loads the invoice with its owner and logs and
 * returns when the status is anything but Open; otherwise it hands the invoice to
 * InvoiceService.CloseInvoiceAsync.
 */
using Api = Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Configuration;
using Melsano.Spa.Engine.Services;
using Hangfire;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs
{
    public class CloseInvoiceJob : Melsano.Spa.Engine.Jobs.BaseJob, ICloseInvoiceJob
    {
        private readonly InvoiceRepository invoiceRepository;
        private readonly InvoiceService invoiceService;
        private readonly ILogger<CloseInvoiceJob> logger;

        public CloseInvoiceJob(
            ILoggerFactory loggerFactory,
            IExecutionLocator executionLocator,
            InvoiceRepository invoiceRepository,
            InvoiceService invoiceService,
            ILogger<CloseInvoiceJob> logger
            )
            : base(loggerFactory, executionLocator)
        {
            this.invoiceRepository = invoiceRepository;
            this.invoiceService = invoiceService;
            this.logger = logger;
        }

        public async Task RunAsync(int invoiceId, IJobCancellationToken jct)
        {
            // The invoice id, as text, is the key given to the base runner.
            await RunAsync(
               $"{invoiceId}",
                jct,
                async ct =>
                {
                    await runAsync(invoiceId, ct);
                },
                true);
        }

        private async Task runAsync(int invoiceId, CancellationToken ct)
        {
            // Get the invoice
            var invoice = await invoiceRepository.SelectInvoiceByIdWithOwnerAsync(invoiceId);
            // Any status other than Open counts as already closed, so a repeat run for such an
            // invoice only writes this log line.
            if (invoice.Status != Api.InvoiceStatus.Open)
            {
                logger.LogInformation($"Invoice with id {invoice.Id} is already closed");
                return;
            }

            await invoiceService.CloseInvoiceAsync(invoice);


        }
    }
}
