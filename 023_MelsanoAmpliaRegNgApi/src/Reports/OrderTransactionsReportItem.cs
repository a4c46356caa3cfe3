/*
 * Report row returned per order, pairing its identity, typed status and creation date with a
 * reduced set of transaction counters.
 */
#nullable enable

namespace Melsano.AmpliaRegNg.Api.Reports;

public class OrderTransactionsReportItem
{
	public Guid OrderId { get; set; }
	public string OrderNumber { get; set; } = null!;
	public OrderStatus OrderStatus { get; set; }
	/// <summary>
	/// Offset-aware, unlike CreationDateUtc in OrderTransactionsReportData.
	/// </summary>
	public DateTimeOffset CreationDate { get; set; }
	/// <summary>
	/// Ints start at zero, so a counter left unset reads as no transactions.
	/// </summary>
	public int EmailCount { get; set; }
	public int SmsCount { get; set; }
	public int PSBioCount { get; set; }
	public int LivenessCompletedCount { get; set; }
	public int DocumentValidationRequestedCount { get; set; }
	public int OrderVideoIdentificationStartedCount { get; set; }
	public int OrderVideoIdentificationCompletedCount { get; set; }
	public int OrderVideoConferenceFaceAuthenticationCount { get; set; }
	/// <summary>
	/// Total PreValidationDocumentFaceMatchingTransaction count
	/// </summary>
	/// <example>2</example>
	public int PreValidationDocumentFaceMatchingCount { get; set; }
}
