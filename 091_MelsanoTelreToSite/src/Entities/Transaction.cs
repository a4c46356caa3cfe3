/*
 * Maps one billable transaction row: the type is stored as its EnumEncoding code and the date as a
 * UTC column with a DateTimeOffset view, while the lists link it to metadata, FaceTec sessions and
 * attempts.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// One billable use (table Transactions); invoices group them per subscription.
/// </summary>
public class Transaction
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }
	public Guid SubscriptionId { get; set; }
	/// <summary>
	/// Computed from SubscriptionId on each read; it is not a stored column of its own.
	/// </summary>
	public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);
	public Guid? AgentId { get; set; }
	public Guid? InvoiceId { get; set; }

	[NotMapped]
	public DateTimeOffset Date { get; set; }
	public DateTime DateUtc { get => Date.UtcDateTime; set => Date = new DateTimeOffset(value, TimeSpan.Zero); }

	[NotMapped]
	public TransactionTypesV2 Type { get; set; }
	[Required, MaxLength(8)]
	public string TypeCode { get => EnumEncoding.GetCode(Type); set => Type = EnumEncoding.GetValue<TransactionTypesV2>(value); }

	[MaxLength(50)]
	public string? TypeDiscriminator { get; set; }
	[MaxLength(200)]
	public string? Details { get; set; }
	public string? ClientVersion { get; set; }

	[MaxLength(40)]
	public string? FaceTecLiveness3dMonthlyUserLatestInstallationId { get; set; }
	public Guid? FaceTecLiveness3dMonthlyUserSubjectId { get; set; }
	public FaceTecSubject? FaceTecLiveness3dMonthlyUserSubject { get; set; }

	public List<TransactionMetadata>? Metadata { get; set; }
	public List<FaceTecSession>? FaceTecSessions { get; set; }
	/// <summary>
	/// Two lists of the same entity type mean two distinct relationships, so EF must be told which
	/// foreign key feeds which list.
	/// </summary>
	public List<FaceTecSession>? FaceTecLiveness3dMonthlySessions { get; set; }
	public List<FaceTecAttempt>? FaceTecAttempts { get; set; }
}
