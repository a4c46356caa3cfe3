/*
 * Paged search filter for the orders report, where every criterion is nullable, so any one of them
 * can be left unset.
 */
#nullable enable
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Reports;

public class OrdersReportSearchParams : PaginatedSearchParams
{
	/// <summary>
	/// Nullable enum from OrdersReportDateFilterTypes, declared alongside the MinDate and MaxDate
	/// bounds.
	/// </summary>
	public OrdersReportDateFilterTypes? DateFilterType { get; set; }
	public DateTimeOffset? MinDate { get; set; }
	public DateTimeOffset? MaxDate { get; set; }
	/// <summary>
	/// List filters take several values at once, such as issue types or certificate type ids.
	/// </summary>
	public List<IssueTypes>? IssueTypes { get; set; }
	public string? OrderNumber { get; set; }
	public List<Guid>? CertificateTypeIds { get; set; }
	public string? CertificateSerialNumber { get; set; }
	/// <summary>
	/// Nullable booleans have three states, so null differs from an explicit false.
	/// </summary>
	public bool? HasConfirmation { get; set; }
	public List<OrderStatus>? OrderStatus { get; set; }
	public string? Name { get; set; }
	public string? Identifier { get; set; }
	public string? Email { get; set; }
	public string? OrganizationName { get; set; }
	public string? OrganizationIdentifier { get; set; }
	public string? ValidationAgentName { get; set; }
	public string? ValidationAgentIdentifier { get; set; }
	public List<ConfirmationRequirementReasons>? ConfirmationRequirementReasons { get; set; }
	public List<WaitingResourcesReasons>? WaitingResourcesReasons { get; set; }
	public bool? HasCnh { get; set; }
	public bool? CnhUploaded { get; set; }
}
