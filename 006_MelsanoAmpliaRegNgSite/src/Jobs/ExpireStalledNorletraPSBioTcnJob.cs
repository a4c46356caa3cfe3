/*
 * Resets the NorletraPSBio state of Brazil orders whose TCN has waited longer than the configured
 * expiration without being validated. runAsync computes a UTC cutoff, then repeatedly loads up to
 * 100 matching orders that are not in a closed status. For each order it records a reset event and
 * calls OrderService.ResetNorletraPSBioStatusAsync with saving and TCN cancellation forced. The
 * base runner is told not to save, since each reset call is passed saveChanges: true.
 */
using Hangfire;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System.Linq.Expressions;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public class ExpireStalledNorletraPSBioTcnJob : BaseJob, IExpireStalledNorletraPSBioTcnJob
{
	private readonly OrderService orderService;
	private readonly AppDbContext dbContext;
	private readonly EntitiesRepository entitiesRepository;
	private readonly ITimeProvider timeProvider;
	private readonly IOptions<NorletraPSBioConfig> norletraPSBioConfig;

	public ExpireStalledNorletraPSBioTcnJob(
		ILoggerFactory loggerFactory,
		IExecutionLocator executionLocator,
		OrderService orderService,
		AppDbContext dbContext,
		EntitiesRepository entitiesRepository,
		ITimeProvider timeProvider,
		IOptions<NorletraPSBioConfig> norletraPSBioConfig) : base(loggerFactory, executionLocator)
	{
		this.orderService = orderService;
		this.dbContext = dbContext;
		this.entitiesRepository = entitiesRepository;
		this.timeProvider = timeProvider;
		this.norletraPSBioConfig = norletraPSBioConfig;
	}

	public Task RunAsync(IJobCancellationToken jct)
	{
		return RunAsync(
			versionInfo: null,
			jct,
			runAsync,
			saveChanges: false);
	}

	private async Task runAsync(CancellationToken ct)
	{
		// Example: with Now at 12:00 and a TcnExpiration of two hours, orders whose
		// NorletraPSBioDateUtc is before 10:00 UTC qualify.
		var cutoffDateUtc = (timeProvider.Now - norletraPSBioConfig.Value.TcnExpiration).UtcDateTime;

		// Status values become their codes so they can be compared with the stored StatusCode.
		var closedStatusCodes = Constants.ClosedOrderStatus
			.Select(s => s.GetCode())
			.ToArray();

		List<BrazilOrder> batch;

		do
		{
			// Each pass takes the first 100 matches with no offset or ordering, so progress
			// depends on processed orders no longer matching this filter.
			batch = await dbContext.BrazilOrders
				.Where(o => o.NorletraPSBioTcn != null && o.NorletraPSBioDateUtc != null
					&& o.NorletraPSBioDateUtc < cutoffDateUtc
					&& o.ValidationDateUtc == null
					&& !closedStatusCodes.Contains(o.StatusCode))
				.Take(100)
				.ToListAsync(ct);

			foreach (var order in batch)
			{
				if (ct.IsCancellationRequested)
				{
					break;
				}

				entitiesRepository.AddEvent(null, EventTypes.NorletraPSBioOrderTcnReset, order);

				await orderService.ResetNorletraPSBioStatusAsync(order, saveChanges: true, forceCancelTcn: true);
			}
		} while (batch.Count == 100 && !ct.IsCancellationRequested);
	}
}
