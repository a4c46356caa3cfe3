/*
 * Paged search filter for order transaction rows by optional date bounds and order number.
 */
using Melsano.Spa.Api;

#nullable enable

namespace Melsano.AmpliaRegNg.Api.Reports;

public class OrderTransactionsReportSearchParams : PaginatedSearchParams
{
	public DateTimeOffset? MinDate { get; set; }
	public DateTimeOffset? MaxDate { get; set; }
	public string? OrderNumber { get; set; }
}
