/*
 * Hangfire job that fills in NorletraPSBio CPF existence data for Brazil orders that lack it.
 * runAsync pages through those orders in ascending Id order. For each order, processOrderAsync
 * checks the holder's CPF with INorletraPSBioService and passes the result to OrderService, which
 * stores and saves it. A failure on one order is logged and counted without stopping the batch,
 * and totals are logged after each batch and at the end.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Jobs
{
	public class NorletraPSBioCpfExistsDataJob : BaseJob
	{
		private AppDbContext dbContext;
		private INorletraPSBioService norletraPSBioService;
		private OrderService orderService;
		private IOptions<GeneralConfig> generalConfig;
		public NorletraPSBioCpfExistsDataJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			AppDbContext dbContext,
			INorletraPSBioService norletraPSBioService,
			OrderService orderService,
      IOptions<GeneralConfig> generalConfig) : base(loggerFactory, executionLocator)
		{
			this.dbContext = dbContext;
			this.norletraPSBioService = norletraPSBioService;
			this.orderService = orderService;
			this.generalConfig = generalConfig;
		}
		/// <summary>
		/// Hangfire runs only one instance of this job at a time; batchSize also serves as the
		/// BaseJob batch id.
		/// </summary>
		[DisableConcurrentExecution(1)]
		public Task RunAsync(int batchSize, IJobCancellationToken jct)
		{
			return base.RunAsync(batchSize.ToString(), jct, ct => runAsync(batchSize, ct), traceCheckpoints: true);
		}
		private async Task runAsync(int batchSize, CancellationToken ct)
		{
			this.Logger.LogInformation("Starting NorletraPSBio CPF exists data processing with batch size {BatchSize}", batchSize);
			int totalProcessed = 0;
			int totalErrors = 0;
      // Keyset paging cursor: each query resumes after the last Id seen instead of relying on the
      // null-blob filter alone.
      Guid? lastId = null;
      while (true)
	    {
        ct.ThrowIfCancellationRequested();
        var query = dbContext.BrazilOrders
          .Include(o=> o.Holder)
          .Where(o =>o.NorletraPSBioCpfExistsDataBlobId == null);
        if (lastId.HasValue)
          query = query.Where(o => o.Id > lastId.Value);
        var orders = await query.OrderBy(o => o.Id)
            .Take(batchSize)
            .ToListAsync(ct);
        // The run ends only when no order with a null blob id and a higher Id remains.
        if (orders.Count == 0)
          break;
        this.Logger.LogInformation("Processing batch of {BatchCount} orders", orders.Count);
        foreach (var order in orders)
        {
          try
          {
            await processOrderAsync(order);
            totalProcessed++;
          }
          catch (Exception ex)
          {
            this.Logger.LogError(ex, "Error processing order {OrderNumber}", order.Number);
            // Marks only the order's own entry as Unchanged, so the edits left by the failed
            // attempt are not written by a later SaveChanges on this context.
            dbContext.Entry(order).State = EntityState.Unchanged;
            totalErrors++;
          }
          // The cursor also advances past failed and skipped orders. Orders without a CPF keep a
          // null blob id, so without this step they would be fetched again forever.
          lastId = order.Id;
        }
        this.Logger.LogInformation("Completed batch. Total processed: {TotalProcessed}, Total errors: {TotalErrors}", totalProcessed, totalErrors);
      }
			this.Logger.LogInformation("Finished NorletraPSBio CPF exists data processing. Total processed: {TotalProcessed}, Total errors: {TotalErrors}", totalProcessed, totalErrors);
		}
    private async Task processOrderAsync(BrazilOrder brazilOrder)
		{
			var cpf = brazilOrder.TypedHolder?.Cpf;
			if (string.IsNullOrEmpty(cpf))
			{
				this.Logger.LogWarning("Order {OrderNumber} does not have a valid CPF, skipping", brazilOrder.Number);
				return;
			}
			if (brazilOrder.NorletraPSBioCpfExistsDataBlobId.HasValue)
			{
				this.Logger.LogDebug("Order {OrderNumber} already has NorletraPSBioCpfExistsDataBlobId, skipping", brazilOrder.Number);
				return;
			}
			// The raw CPF reaches the logs only when EnableSensitiveDataLogging is on.
			if (generalConfig.Value.EnableSensitiveDataLogging)
				this.Logger.LogDebug("Processing NorletraPSBio CPF exists data for order {OrderNumber} with CPF {Cpf}", brazilOrder.Number, cpf);
			// The check result is stored through SaveCpfExistsDataAsync first, and then
			// UpdateAndSaveOrderAsync persists the order; any exception from these calls goes to
			// runAsync's catch.
			var cpfCheckResult = await this.norletraPSBioService.CpfExistsWithSourceAsync(cpf);
			await orderService.SaveCpfExistsDataAsync(brazilOrder, cpfCheckResult);
			await orderService.UpdateAndSaveOrderAsync(brazilOrder);
			this.Logger.LogDebug("Successfully processed NorletraPSBio CPF exists data for order {OrderNumber}", brazilOrder.Number);
		}
	}
}
