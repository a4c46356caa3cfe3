/*
 * Records one import run tied to a file and an agent, which moves from Start to either Complete or
 * Fail. Enum and date values live in unmapped properties, and mapped companion properties convert
 * them to short codes and UTC DateTime columns on every read and write. Fail also packs the
 * failing row numbers into a comma-separated column capped at MaxStoredFailedRows entries, while
 * the full count is kept separately.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class PepImport : IEntity
{
	/// <summary>
	/// Caps how many failing row numbers FailedRowsList writes; FailedRowsCount still holds the
	/// true total.
	/// </summary>
	public const int MaxStoredFailedRows = 20;

	[Key]
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	[NotMapped]
	public EntityTypes EntityType => EntityTypes.PepImport;

	[NotMapped]
	public SubscriptionSpecifier SubscriptionSpecifier => SubscriptionSpecifier.Root;

	public Guid FileId { get; set; }

	public Guid AgentId { get; set; }
	public Agent Agent { get; set; }

	[NotMapped]
	public DateTimeOffset Date { get; set; }
	public DateTime DateUtc
	{
		get => Date.UtcDateTime;
		// The column value is treated as UTC; DateTimeOffset rejects a DateTime of Local kind
		// whenever the local offset is not zero.
		set => Date = new DateTimeOffset(value, TimeSpan.Zero);
	}

	[NotMapped]
	public PepImportStatus Status { get; set; }
	
	[Required]
	[MaxLength(3)]
	public string StatusCode
	{
		get => EnumEncoding.GetCode(Status);
		set => Status = EnumEncoding.GetValue<PepImportStatus>(value);
	}

	[NotMapped]
	public DateTimeOffset? CompletedDate { get; set; }
	public DateTime? CompletedDateUtc
	{
		get => CompletedDate?.UtcDateTime;
		set => CompletedDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
	}

	[NotMapped]
	public PepImportFailures? Failure { get; set; }

	[MaxLength(3)]
	public string? FailureCode
	{
		get => Failure.HasValue ? EnumEncoding.GetCode(Failure.Value) : null;
		set => Failure = value == null ? null : EnumEncoding.GetValue<PepImportFailures>(value);
	}

	[MaxLength(200)]
	public string? FailedRows { get; set; }

	[NotMapped]
	public List<int>? FailedRowsList
	{
		// Each read parses a fresh list, so editing the returned list leaves FailedRows unchanged;
		// assign the property again to store a change.
		get => string.IsNullOrEmpty(FailedRows) ? null : FailedRows.Split(',').Select(int.Parse).ToList();
		// Null or empty lists store null; otherwise only the first 20 numbers are joined, e.g. [3,
		// 17, 42] becomes "3,17,42".
		set => FailedRows = value?.Count > 0 ? string.Join(',', value.Take(MaxStoredFailedRows)) : null;
	}

	public int? FailedRowsCount { get; set; }

	public void Start()
		=> Status = PepImportStatus.Processing;

	public void Complete(DateTimeOffset now)
	{
		Status = PepImportStatus.Completed;
		CompletedDate = now;
	}

	public void Fail(DateTimeOffset now, PepImportFailures failure, List<int>? failedRows = null)
	{
		Status = PepImportStatus.Failed;
		CompletedDate = now;
		Failure = failure;
		FailedRowsList = failedRows;
		// A null or empty list leaves the count null rather than zero.
		FailedRowsCount = failedRows?.Count > 0 ? failedRows.Count : null;
	}
}
