/*
 * Allocates an order sequence by inserting an OrderNumber row one above the highest stored
 * AppliedSeq, and retries when the save fails with a unique violation. It then turns the sequence
 * into a dash-grouped number made of the configured series, the sequence and a trailing check
 * digit. Each allocation uses its own service scope and database context.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services;

/// <summary>
/// Provides sequential order numbers, and formatted order numbers.
/// </summary>
public class OrderNumberProvider {
	private readonly IServiceScopeFactory serviceScopeFactory;
	private readonly IOptions<OrderConfig> orderConfig;
	private readonly ITimeProvider timeProvider;
	private readonly ILogger<OrderNumberProvider> logger;

	/// <summary>
	/// Instantiates a <see cref="OrderNumberProvider"/>.
	/// </summary>
	public OrderNumberProvider(IServiceScopeFactory serviceScopeFactory, IOptions<OrderConfig> orderConfig, ITimeProvider timeProvider, ILogger<OrderNumberProvider> logger) {
		this.serviceScopeFactory = serviceScopeFactory;
		this.orderConfig = orderConfig;
		this.timeProvider = timeProvider;
		this.logger = logger;
	}

	/// <summary>
	/// Provides an order number string for a monotonically incrementing sequence of orders.
	/// </summary>
	public async Task<string> GetNextNumberAsync(Guid orderId) {
		var seq = await getNextSeqAsync(orderId);
		return getNumber(seq);
	}

	// Returns the next sequence value.
	// No value can be returned twice.
	private async Task<int> getNextSeqAsync(Guid orderId) {
		// A fresh scope gives this loop its own AppDbContext, apart from any context the caller
		// holds.
		using var scope = serviceScopeFactory.CreateScope();
		var appDbContext = scope.ServiceProvider.GetRequiredService<AppDbContext>();

		while (true) {
			OrderNumber? orderNumber = null;

			try {
				// Callers running at the same time can read the same maximum and compute the same
				// nextSeq; the loser's save hits the unique violation caught below and the loop
				// rereads.
				var prev = await appDbContext.OrderNumbers.OrderByDescending(on => on.AppliedSeq).FirstOrDefaultAsync();
				int nextSeq = (prev?.AppliedSeq ?? 0) + 1;

				orderNumber = new OrderNumber {
					CreationDate = timeProvider.Now,
					OrderId = orderId,
					AppliedSeq = nextSeq
				};

				appDbContext.OrderNumbers.Add(orderNumber);
				await appDbContext.SaveChangesAsync();

				return orderNumber.AppliedSeq;

			} catch (Exception exc) when (EngineUtil.IsUniqueViolationSqlException(exc)) {
				logger.LogInformation(exc, "Lost order number allocation race, trying again");

				// Detaching the rejected row keeps the next SaveChangesAsync from trying to insert
				// it again.
				appDbContext.Entry(orderNumber!).State = EntityState.Detached;
			}
		}
	}

	// Provides a string representation of the digits.
	private string getNumber(int seq) {
		int maxSeqForOrder = (int)Math.Pow(10, orderConfig.Value.OrderIndexLength);
		// The sequence must fit in OrderIndexLength digits; with length 3, 1000 throws.
		if (seq >= maxSeqForOrder) {
			throw new Exception($"Order sequence {seq} exceeds maximum of {maxSeqForOrder - 1}");
		}

		// For example, series 1234, length 3 and seq 5 give 1234005, and with check digit c that
		// becomes "012-340-05c".
		int full = orderConfig.Value.OrderNumberSeries * maxSeqForOrder + seq;

		// Append a verification/control digit.
		int fullWithCd = 10 * full + Util.GetOrderNumberCheckDigit(full);

		// Formats to 123-456-789
		return formatNumber(fullWithCd);
	}

	// 123456789 --> "123-456-789"
	private static string formatNumber(int n) {
		// D9 pads with leading zeros to nine digits, so shorter numbers still slice into three
		// groups.
		var digitGroups = n.ToString("D9");
		return $"{digitGroups[..3]}-{digitGroups[3..6]}-{digitGroups[6..9]}";
	}
}
