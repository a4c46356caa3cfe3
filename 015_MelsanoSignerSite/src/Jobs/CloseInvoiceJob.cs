/*
 * Closes a single invoice by id as a background job. The invoice is loaded together with its
 * owner, and only an Open invoice is passed on to the invoice service to be closed. The work runs
 * inside the base job wrapper, labelled with the invoice id.
 */
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Jobs
{
	public class CloseInvoiceJob : BaseJob, ICloseInvoiceJob
	{
		private readonly InvoiceRepository invoiceRepository;
		private readonly InvoiceService invoiceService;
		private readonly ILogger<CloseInvoiceJob> logger;

		public CloseInvoiceJob(ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			InvoiceRepository invoiceRepository,
			InvoiceService invoiceService,
			ILogger<CloseInvoiceJob> logger) 
			: base(loggerFactory, executionLocator)
		{
			this.invoiceRepository = invoiceRepository;
			this.invoiceService = invoiceService;
			this.logger = logger;
		}

		/// <summary>
		/// The invoice id, formatted as a string, is the label handed to the base job for this run.
		/// </summary>
		public async Task RunAsync(int invoiceId, IJobCancellationToken jct) => await base.RunAsync($"{invoiceId}", jct,
			async (ct) =>
			{
				await runAsync(invoiceId, ct);
			}, true);

		private async Task runAsync(int invoiceId, CancellationToken ct)
		{
			var invoice = await invoiceRepository.SelectInvoiceByIdWithOwnerAsync(invoiceId);

			// Only Open invoices are closed. Any other status is logged and skipped, so running
			// again for the same id changes nothing.
			if (invoice.Status != InvoiceStatus.Open)
			{
				logger.LogInformation($"Invoice with id {invoice.Id} is already closed");
				return;
			}

			// How the invoice is closed, and what gets written, is left to the invoice service.
			await invoiceService.CloseInvoiceAsync(invoice);
		}
	}
}
