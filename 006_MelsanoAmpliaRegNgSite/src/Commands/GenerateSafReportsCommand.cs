/*
 * Builds SAF report data for orders that completed the proof-of-life step and have neither SAF
 * storage id set. It counts the matching orders once, then in steps of batchSize reruns the query
 * and takes the first batchSize rows. Each saved order gets both ids, which removes it from the
 * next query. For each order it records an audited event with the order id, then searches SAF by
 * certificate type, creation date, RA number and order number. It records a second event holding
 * the single result item and stores both event ids on the order.
 */
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("generate-saf-reports", "Generate SAF reports, optional args --batchsize X --logfrequency Y")]
public class GenerateSafReportsCommand: ICommand
{
	private readonly AppDbContext dbContext;
	private readonly ISafService safService;
	
	/// <summary>
	/// Defaults when no arguments are given. A logFrequency of 0 turns logging off, and batchSize
	/// from arguments must be positive.
	/// </summary>
	private int logFrequency = 1;
	private int batchSize = 100;

	public GenerateSafReportsCommand(AppDbContext dbContext, ISafService safService)
	{
		this.dbContext = dbContext;
		this.safService = safService;
	}

	public async Task RunAsync(List<string> args)
	{
		if (args.Any())
		{
			consumeArgs(args);
		}
		await generateSafReportsAsync(logFrequency);
	}

	private async Task generateSafReportsAsync(int logFrequency)
	{
		int countAll = await getCountAsync();
		
		// Process 'batchSize' entities at a time
		for (int startIndex = 0; startIndex < countAll; startIndex += batchSize)
		{
			// No Skip is used because saved orders leave the filter. The number of passes comes
			// from countAll, so 250 orders with batchSize 100 give passes at 0, 100 and 200.
			List<Order> orders = await getQuery()
				.OrderBy(o => o.Number).ThenBy(o => o.CreationTime)
				.Take(batchSize)
				.ToListAsync();

			foreach (Order o in orders)
			{
				// startIndex is passed, not the order's position. With batchSize 100 and
				// logFrequency 3, start indexes 0 and 300 are logged but 100 and 200 are not.
				logIfFrequency(startIndex, $"Generating SAF report for order {o.Number}");

				EventData evt = Event.RunAudited(GeneratedEventTypes.GenerateSafOrderData, eventData =>
				{
					eventData.Set(new
					{
						OrderId = o.Id
					});
				}, EventAudit.Batch(Guid.NewGuid()));

				var req = new SafListPaginatedSearchParams()
				{
					CertificateType = o.Product.CertificateType.ToCertificateTypes(),
					StartDate = o.CreationTime.LocalDateTime,
					EndDate = o.CreationTime.LocalDateTime,
					RaNumber = o.RegistrationAuthority.Number,
					OrderNumber = int.Parse(o.Number),
					OrderType = OrderDirection.Emitted
				};

				var b = await safService.SearchAsync(req);

				EventData evt2 = Event.RunAudited(GeneratedEventTypes.JsonEmitDataToFile, eventData =>
				{
					eventData.Set(new
					{
						Model = b.Items.Single(),
						TemplateName = "AtendimentoEmitidoSAF",
						FileVersion = 1
					});

				}, EventAudit.Batch(Guid.NewGuid()));

				o.SafSearchByOrderDataStorageId = evt.Id;
				o.SafSearchByQueryStorageId = evt2.Id;

				await dbContext.SaveChangesAsync();
			}
		}
	}

	private void logIfFrequency(int index, string log)
	{
		if (logFrequency > 0 && index % logFrequency == 0)
		{
			Console.WriteLine(log);
		}
	}

	private IQueryable<Order> getQuery()
	{
		var bioFlag = (OrderValidationSteps.ProofOfLife).ToFlag();

		return
			dbContext.Orders
				.Include(o => o.Holder)
				.Include(o => o.RegistrationAuthority)
				.Where(o =>
					(o.CompletedValidationStepsFlags & bioFlag) != 0 &&
					o.SafSearchByOrderDataStorageId == null &&
					o.SafSearchByQueryStorageId == null
				);
	}

	private Task<int> getCountAsync()
	{
		var q = getQuery();
		return q.CountAsync();
	}

	private void consumeArgs(List<string> args)
	{
		for (int i = 0; i < args.Count; i++)
		{
			// Options are matched case-insensitively, and unknown arguments are ignored. Each
			// option consumes its following value through i++.
			switch (args[i].ToLower())
			{
				case "--logfrequency":
					// Zero is accepted here and disables logging in logIfFrequency.
					if (i + 1 < args.Count && int.TryParse(args[i + 1], out int logfreq) && logfreq >= 0)
					{
						logFrequency = logfreq;
						i++;
					}
					else
					{
						throw new ArgumentException("Invalid argument for --logFrequency");
					}

					break;
				case "--batchsize":
					if (i + 1 < args.Count && int.TryParse(args[i + 1], out int batch) && batch > 0)
					{
						batchSize = batch;
						i++;
					}
					else
					{
						throw new ArgumentException("Invalid argument for --batchsize");
					}

					break;
			}
		}
	}
}
