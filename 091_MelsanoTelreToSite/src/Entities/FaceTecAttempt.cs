using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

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

	[NotMapped]
	public DateTimeOffset Date { get; set; }
	public DateTime DateUtc { get => Date.UtcDateTime; set => Date = new DateTimeOffset(value, TimeSpan.Zero); }
}
