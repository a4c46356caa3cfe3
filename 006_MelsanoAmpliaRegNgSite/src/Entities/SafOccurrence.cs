/*
 * A notification record identified by its source Number, holding sync state, flags, contact and
 * identity fields, and a set of feature values reached through SafOccurrenceFeature rows. It
 * reports itself as a root-level SafOccurrence entity. Its last sync time is held as an offset
 * value that is mirrored into a UTC column for storage.
 */
#nullable disable

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class SafOccurrence : IEntity, IHasId {
	[Key]
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	/// <summary>
	/// Always the root specifier, whatever the record's contents.
	/// </summary>
	public SubscriptionSpecifier SubscriptionSpecifier { get => SubscriptionSpecifier.Root; }

	public EntityTypes EntityType { get => EntityTypes.SafOccurrence; }

	/// <summary>
	/// ID, número da notificação na origem
	/// </summary>
	[Required]
	[MaxLength(255)]
	public String Number { get; set; }

	/// <summary>
	/// Data da última sincronização
	/// </summary>
	[NotMapped]
	public DateTimeOffset? LastSyncDate { get; set; }

	/// <summary>
	/// Persisted form of LastSyncDate: reading converts it to UTC, so 10:00 at offset -03:00
	/// becomes 13:00. Writing treats the value as offset zero, and null maps to null in both
	/// directions.
	/// </summary>
	public DateTime? LastSyncDateUtc {
		get => (this.LastSyncDate?.UtcDateTime);
		set => this.LastSyncDate = (value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null);
	}

	public Guid? BlobId { get; set; }

	public Boolean PendingSync { get; set; }

	public Boolean PendingProcess { get; set; }

	public Boolean Top { get; set; }

	public List<SafOccurrenceFeature> Features { get; set; }

	public Int32? PhotoCount { get; set; }

	public DateTime? Date { get; set; }
	[MaxLength(200)]
	public String EmailAddress { get; set; }
	[MaxLength(25)]
	public String Phone { get; set; }
	[MaxLength(11)]
	public String Cpf { get; set; }
	[MaxLength(20)]
	public String Identification { get; set; }
	[MaxLength(20)]
	public String Identification2 { get; set; }
	public Int32? IdentificationExpediterCode { get; set; }
	[MaxLength(2)]
	public String IdentificationFederativeUnit { get; set; }
}
