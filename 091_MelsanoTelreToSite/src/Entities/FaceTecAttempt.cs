/*
 * Maps one row of the attempts table; hashes and flags are stored directly, while the ID scan side
 * and decision live in [NotMapped] properties backed by a code or JSON column. Those backing
 * columns are computed from the typed property on every read, so code sets the typed property and
 * the mapping stores the derived value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// One call of a FaceTec session (table FaceTecAttempts); its data is stored as a versioned JSON blob.
/// </summary>
public class FaceTecAttempt
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }
	public Guid SessionId { get; set; }
	public FaceTecSession? Session { get; set; }
	public Guid? ParentId { get; set; }
	public Guid? ServerSessionId { get; set; }
	public Guid? TransactionId { get; set; }
	public Transaction? Transaction { get; set; }
	public bool Success { get; set; }
	[MaxLength(32)]
	public byte[]? FaceScanHash { get; set; }
	[MaxLength(32)]
	public byte[]? IdScanHash { get; set; }
	public bool HasLegacyRawResponseBlob { get; set; }
	public int JsonStorageBlobVersion { get; set; }

	public bool IsChosenForIdScan { get; set; }

	[NotMapped]
	public FaceTecIdScanDocumentSides? IdScanDocumentSide { get; set; }

	[MaxLength(3)]
	public string? IdScanDocumentSideCode
	{
		get => IdScanDocumentSide.HasValue ? EnumEncoding.GetCode(IdScanDocumentSide.Value) : null;
		// Null clears the side; any other value goes to EnumEncoding.GetValue untrimmed.
		set => IdScanDocumentSide = value == null ? null : EnumEncoding.GetValue<FaceTecIdScanDocumentSides>(value);
	}

	/// <summary>
	/// The ID-scan verdict of this attempt, kept as JSON in IdScanDecisionJson.
	/// </summary>
	[NotMapped]
	public FaceTecIdScanDecisionMetadata? IdScanDecision { get; set; }

	public string? IdScanDecisionJson
	{
		// Serializes afresh on every read, so any change made to IdScanDecision after loading is
		// what gets saved.
		get => IdScanDecision == null ? null : Newtonsoft.Json.JsonConvert.SerializeObject(IdScanDecision);
		set => IdScanDecision = value == null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<FaceTecIdScanDecisionMetadata>(value);
	}

	public int IdScanDecisionVersion { get; set; }

	[NotMapped]
	public DateTimeOffset Date { get; set; }
	/// <summary>
	/// Stored values are read back as UTC; a DateTime of Local kind makes the DateTimeOffset
	/// constructor throw unless the local offset is zero.
	/// </summary>
	public DateTime DateUtc { get => Date.UtcDateTime; set => Date = new DateTimeOffset(value, TimeSpan.Zero); }
}
