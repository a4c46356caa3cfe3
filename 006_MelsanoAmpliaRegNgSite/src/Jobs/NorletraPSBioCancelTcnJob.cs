/*
 * Hangfire job that cancels a NorletraPSBio TCN for one Brazil order. RunAsync passes the tcn to
 * BaseJob as the batch id. runAsync loads the order, hands the cancellation to OrderService and
 * then saves the changes tracked on the context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Jobs
{
	public class NorletraPSBioCancelTcnJob : BaseJob, INorletraPSBioCancelTcnJob
	{
		private readonly OrderService orderService;
		private readonly AppDbContext dbContext;
		private readonly EntitiesRepository entitiesRepository;
		public NorletraPSBioCancelTcnJob(
			ILoggerFactory loggerFactory,
			IExecutionLocator executionLocator,
			OrderService orderService,
			AppDbContext dbContext,
            EntitiesRepository entitiesRepository) : base(loggerFactory, executionLocator)
		{
			this.orderService = orderService;
			this.dbContext = dbContext;
            this.entitiesRepository = entitiesRepository;
        }
		public async Task RunAsync(string tcn, Guid orderId, IJobCancellationToken jct)
		{
			await base.RunAsync(tcn, jct, ct => runAsync(tcn, orderId, ct), traceCheckpoints: true);
		}
		private async Task runAsync(string tcn, Guid orderId, CancellationToken ct)
		{
			// If the order is missing, the run ends with an ApiException carrying NotFoundOrderId,
			// before any cancellation is attempted.
			var order = await dbContext.BrazilOrders
				.FirstOrDefaultAsync(o => o.Id == orderId)
				?? throw new ApiException(ErrorCodes.NotFoundOrderId, $"Brazil order {orderId} not found");
			await orderService.CancelNorletraPSBioTcnAsync(order, tcn, false);
			// Persists the changes tracked on this context, including any that the cancel call
			// made to the loaded order.
			await dbContext.SaveChangesAsync();
		}
	}
}
