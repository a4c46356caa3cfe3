/*
 * Builds read models for payment gateway operations from the repository: a paginated list, an
 * outcome summary and a single-operation details view. List and details both go through fill,
 * which copies the shared fields and looks up an organization name in a dictionary keyed by
 * subscription id. That dictionary is loaded in one batch query per call. The summary takes the
 * current UTC time from the time service, derives 24-hour, 7-day and 30-day windows from it, and
 * splits the repository's per-status counts into succeeded and everything else.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;

namespace Melsano.Signer.Site.Business;

public class PaymentGatewayOperationService
{
	/// <summary>
	/// Applies only to list rows; the details view keeps the full error message copied by fill.
	/// </summary>
	public const int ListErrorMessageMaxLength = 200;

	private readonly PaymentGatewayOperationRepository repository;
	private readonly ITimeService timeService;

	public PaymentGatewayOperationService(PaymentGatewayOperationRepository repository, ITimeService timeService)
	{
		this.repository = repository;
		this.timeService = timeService;
	}

	public async Task<PaginatedSearchResponse<PaymentGatewayOperationModel>> ListAsync(PaymentGatewayOperationListParameters parameters)
	{
		var page = await this.repository.SelectPaginatedAsync(parameters);

		// Only rows with a subscription contribute ids, and the returned names are keyed by those
		// subscription ids.
		var orgIds = page.Items
			.Where(o => o.SubscriptionId.HasValue)
			.Select(o => o.SubscriptionId!.Value);

		var names = await this.repository.SelectOrganizationNamesAsync(orgIds);

		var models = page.Items
			.Select(o => {
				var model = fill(new PaymentGatewayOperationModel(), o, names);
				// Replaces the full message set by fill, so a 350-character message shows as its
				// first 200 characters.
				model.ErrorMessage = truncate(o.ErrorMessage, ListErrorMessageMaxLength);
				return model;
			})
			.ToList();

		return new PaginatedSearchResponse<PaymentGatewayOperationModel>(models, page.TotalCount);
	}

	public async Task<PaymentGatewayOperationSummaryModel> GetSummaryAsync()
	{
		DateTime now = this.timeService.GetDateNow().UtcDateTime;

		// All three window starts are measured back from the same instant, so the windows nest
		// consistently.
		var counts = await this.repository.SelectOutcomeCountsAsync(
			last30DaysUtc: now.AddDays(-30),
			last7DaysUtc: now.AddDays(-7),
			last24HoursUtc: now.AddHours(-24));

		return new PaymentGatewayOperationSummaryModel {
			Last24Hours = window(counts, c => c.Last24Hours),
			Last7Days = window(counts, c => c.Last7Days),
			Last30Days = window(counts, c => c.Last30Days),
			LastSucceededDate = toOffset(await this.repository.SelectLastDateUtcAsync(PaymentGatewayOperationStatus.Succeeded)),
			LastFailedDate = toOffset(await this.repository.SelectLastDateUtcAsync(PaymentGatewayOperationStatus.Failed))
		};
	}

	public async Task<PaymentGatewayOperationDetailsModel> GetDetailsAsync(Guid id)
	{
		var operation = await this.repository.SelectByIdAsync(id);

		// With no subscription an empty set is queried, which leaves OrganizationName null.
		var names = await this.repository.SelectOrganizationNamesAsync(
			operation.SubscriptionId.HasValue ? new[] { operation.SubscriptionId.Value } : Array.Empty<Guid>());

		var invoice = await this.repository.SelectInvoiceOrDefaultAsync(operation.InvoiceId);

		var model = fill(new PaymentGatewayOperationDetailsModel(), operation, names);
		model.GatewayAccountKey = operation.GatewayAccountKey;
		model.GatewayInvoiceId = operation.GatewayInvoiceId;
		model.GatewayInvoiceKey = operation.GatewayInvoiceKey;
		model.LrCode = operation.LrCode;
		model.RawResponse = operation.RawResponse;
		// The invoice lookup may return nothing, in which case month and year stay null.
		model.InvoiceMonth = invoice?.Month;
		model.InvoiceYear = invoice?.Year;

		return model;
	}

	private static T fill<T>(T model, Entities.PaymentGatewayOperation operation, Dictionary<Guid, string> organizationNames)
		where T : PaymentGatewayOperationModel
	{
		model.Id = operation.Id;
		model.Date = operation.Date;
		model.Gateway = operation.Gateway;
		model.Type = operation.Type;
		model.Status = operation.Status;
		model.Value = operation.Value;
		model.SubscriptionId = operation.SubscriptionId;
		// Null when the operation has no subscription or the subscription id has no name entry.
		model.OrganizationName = operation.SubscriptionId.HasValue && organizationNames.TryGetValue(operation.SubscriptionId.Value, out var name) ? name : null;
		model.InvoiceId = operation.InvoiceId;
		model.ErrorCode = operation.ErrorCode;
		model.ErrorMessage = operation.ErrorMessage;
		model.Details = operation.Details;

		return model;
	}

	/// <summary>
	/// Total sums every status row, while succeeded sums only rows whose code equals the encoded
	/// Succeeded value. Failed is the difference, so any other status counts as failed: rows
	/// Succeeded 8, Failed 2, Pending 1 give 11 total, 8 succeeded, 3 failed.
	/// </summary>
	private static PaymentGatewayOperationSummaryWindowModel window(List<PaymentGatewayOperationOutcomeCounts> counts, Func<PaymentGatewayOperationOutcomeCounts, int> inWindow)
	{
		string succeededCode = Melsano.Spa.Engine.EnumEncoding.GetCode(PaymentGatewayOperationStatus.Succeeded);
		int total = counts.Sum(inWindow);
		int succeeded = counts.Where(c => c.StatusCode == succeededCode).Sum(inWindow);

		return new PaymentGatewayOperationSummaryWindowModel {
			Total = total,
			Succeeded = succeeded,
			Failed = total - succeeded
		};
	}

	/// <summary>
	/// The stored value is treated as UTC and wrapped with a zero offset, and null passes through.
	/// </summary>
	private static DateTimeOffset? toOffset(DateTime? utc) =>
		utc.HasValue ? new DateTimeOffset(utc.Value, TimeSpan.Zero) : null;

	/// <summary>
	/// Null and strings no longer than maxLength come back unchanged.
	/// </summary>
	private static string? truncate(string? value, int maxLength) =>
		value is not null && value.Length > maxLength ? value.Substring(0, maxLength) : value;
}
