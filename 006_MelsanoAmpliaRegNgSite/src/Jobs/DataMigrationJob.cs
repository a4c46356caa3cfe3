/*
 * Migrates orders from scheme version 1 to version 2 as a background job. RunAsync passes the
 * requested version and batch size to the base job runner. runAsync stores the batch size in a
 * field, then dispatches on the version: only version 2 is handled, and any other number throws
 * NotImplementedException. updateToVersion2Async pages through version-1 orders and their holders
 * by ascending Id and calls updateOrderToVersion2Async on each. It saves every order on its own,
 * so one failing order does not stop the rest.
 */
using Hangfire;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Linq.Expressions;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public partial class DataMigrationJob : BaseJob, IDataMigrationJob
{
	private readonly AppDbContext dbContext;
	private readonly IOptions<SerproConfig> serproConfig;
	private readonly GeolocationService geolocationService;
	private readonly IOptions<AppAmpliaOptions> appAmpliaOptions;
	private readonly IAmpliaHelperService ampliaHelperService;
	private readonly IOptions<OrderConfig> orderConfig;

	/// <summary>
	/// Default only; runAsync overwrites it with the caller's batch size before any paging starts.
	/// </summary>
	private int batchSize = 100;

	public DataMigrationJob(
		ILoggerFactory loggerFactory,
		IExecutionLocator executionLocator,
		AppDbContext dbContext,
		IOptions<SerproConfig> serproConfig,
		GeolocationService geolocationService,
		IOptions<AppAmpliaOptions> appAmpliaOptions,
		IAmpliaHelperService ampliaHelperService,
		IOptions<OrderConfig> orderConfig) : base(loggerFactory, executionLocator)
	{
		this.dbContext = dbContext;
		this.serproConfig = serproConfig;
		this.geolocationService = geolocationService;
		this.appAmpliaOptions = appAmpliaOptions;
		this.ampliaHelperService = ampliaHelperService;
		this.orderConfig = orderConfig;
	}

	public Task RunAsync(int version, int batchSize, IJobCancellationToken jct)
	{
		return base.RunAsync(version.ToString(), jct, ct => runAsync(version, batchSize, ct), saveChanges: true);
	}

	private async Task runAsync(int version, int batchSize, CancellationToken ct)
	{
		this.batchSize = batchSize;

		if (version == 2)
		{
			await updateToVersion2Async(ct);
		}
		else
		{
			throw new NotImplementedException();
		}
	}

	private async Task updateToVersion2Async(CancellationToken ct)
	{
		var query = dbContext.Orders
			.Include(o => o.Holder)
			.Where(o => o.SchemeVersion == 1);

		var any = await query.AnyAsync(ct);

		if (!any)
		{
			return;
		}

		// Keyset paging: each page asks for Ids greater than the last one seen. With batchSize 100
		// and 250 matching orders, the pages hold 100, 100 and 50 orders, and then an empty page
		// ends the loop.
		Guid? lastId = null;
		int n = 0;

		while (true)
		{
			var q = query;

			if (lastId is Guid v)
			{
				q = q.Where(q => q.Id > v);
			}

			var dataPage = await q.OrderBy(q => q.Id).Take(batchSize).ToListAsync(ct);

			if (!dataPage.Any())
			{
				break;
			}

			foreach (var order in dataPage)
			{
				ct.ThrowIfCancellationRequested();

				try
				{
					await updateOrderToVersion2Async(order, ct);
					await dbContext.SaveChangesAsync(ct);
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, $"Error migrating order {order.Id} to version 2");
					// Returning the failed order to Unchanged keeps its pending edits from being
					// sent again by the next order's SaveChangesAsync.
					dbContext.Entry(order).State = EntityState.Unchanged;
				}

				// Set after both success and failure, so a failed order, still at version 1, is
				// passed over rather than fetched again on every page.
				lastId = order.Id;
			}

			n++;
		}
	}

	/// <summary>
	/// Scheme version 2 keeps the normalized copies of the holder's searchable fields: each is
	/// recomputed by setting its source again.
	/// </summary>
	private Task updateOrderToVersion2Async(Order order, CancellationToken ct)
	{
		var holder = order.Holder;
		holder.EmailAddress = holder.EmailAddress;
		holder.OrganizationIdentifier = holder.OrganizationIdentifier;
		order.Number = order.Number;
		order.SchemeVersion = 2;
		return Task.CompletedTask;
	}
}
