/*
 * Holds four separate table entities: webhook deliveries with a record of their tries,
 * cross-instance event notices, used nonces with an expiry, and MongoDB FaceTec sessions with
 * their migration state. Each stores its dates as UTC DateTime columns and exposes DateTimeOffset
 * views built with a zero offset, and each enum is stored as its EnumEncoding code. Computed
 * members such as SubscriptionSpecifier, LastResponseTime and MongoId convert the stored column on
 * every access instead of keeping a copy.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A webhook call owed to a subscription (table WebhookNotifications), retried until notified.
/// </summary>
public class WebhookNotification
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }
	public Guid SubscriptionId { get; set; }
	/// <summary>
	/// Built anew from SubscriptionId on each read; it has no setter of its own.
	/// </summary>
	public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);

	[NotMapped]
	public WebhookEventTypes Type { get; set; }
	[Required, MaxLength(8)]
	public string TypeCode { get => EnumEncoding.GetCode(Type); set => Type = EnumEncoding.GetValue<WebhookEventTypes>(value); }

	[NotMapped]
	public EntityTypes EntityType { get; set; }
	[Required, MaxLength(3)]
	public string EntityTypeCode { get => EnumEncoding.GetCode(EntityType); set => EntityType = EnumEncoding.GetValue<EntityTypes>(value); }
	public Guid EntityId { get; set; }

	[NotMapped]
	public DateTimeOffset DateEmitted { get; set; }
	public DateTime DateEmittedUtc { get => DateEmitted.UtcDateTime; set => DateEmitted = new DateTimeOffset(value, TimeSpan.Zero); }

	public bool Notified { get; set; }
	public int Attempts { get; set; }
	[NotMapped]
	public DateTimeOffset? DateLastAttempt { get; set; }
	public DateTime? DateLastAttemptUtc { get => DateLastAttempt?.UtcDateTime; set => DateLastAttempt = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
	public int? LastResponseStatusCode { get; set; }
	public int? LastResponseTimeMilliseconds { get; set; }
	[NotMapped]
	public TimeSpan? LastResponseTime { get => LastResponseTimeMilliseconds.HasValue ? TimeSpan.FromMilliseconds(LastResponseTimeMilliseconds.Value) : null; set => LastResponseTimeMilliseconds = value.HasValue ? (int)value.Value.TotalMilliseconds : null; }
	public Guid? LastErrorResponseBlobId { get; set; }
	[NotMapped]
	public bool HasLastErrorResponse => LastErrorResponseBlobId.HasValue;
}

/// <summary>
/// An event other instances of the site pick up (table EventNotifications).
/// </summary>
public class EventNotification
{
	/// <summary>
	/// An int key with no DatabaseGenerated attribute, so by EF Core convention the database
	/// assigns it on insert.
	/// </summary>
	public int Id { get; set; }
	[MaxLength(100)]
	public string Name { get; set; } = default!;
	[NotMapped]
	public DateTimeOffset Date { get; set; }
	public DateTime DateUtc { get => Date.UtcDateTime; set => Date = new DateTimeOffset(value, TimeSpan.Zero); }
}

/// <summary>
/// A nonce already used (table UsedNonces), kept until it could no longer be replayed.
/// </summary>
public class UsedNonce
{
	public int Id { get; set; }
	[Required, MaxLength(32)]
	public string Value { get; set; } = default!;
	[NotMapped]
	public DateTimeOffset KeepUntil { get; set; }
	/// <summary>
	/// KeepUntil is read back with a zero offset, so it compares correctly only with a UTC now.
	/// </summary>
	public DateTime KeepUntilUtc { get => KeepUntil.UtcDateTime; set => KeepUntil = new DateTimeOffset(value, TimeSpan.Zero); }
}

/// <summary>
/// A FaceTec session found in the MongoDB store (table FaceTecMongoSessions) and its migration state.
/// </summary>
public class FaceTecMongoSession
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }
	public Guid SubscriptionId { get; set; }
	[Required, MaxLength(24)]
	public string MongoIdStr { get; set; } = default!;
	[NotMapped]
	public MongoDB.Bson.ObjectId MongoId { get => MongoDB.Bson.ObjectId.Parse(MongoIdStr); set => MongoIdStr = value.ToString(); }
	[Required, MaxLength(50)]
	public string CallDataPath { get; set; } = default!;
	[MaxLength(200)]
	public string? ExternalDatabaseRefId { get; set; }
	public Guid? MigratedAttemptId { get; set; }

	[NotMapped]
	public DateTimeOffset CallDataDate { get; set; }
	public DateTime CallDataDateUtc { get => CallDataDate.UtcDateTime; set => CallDataDate = new DateTimeOffset(value, TimeSpan.Zero); }
	[NotMapped]
	public DateTimeOffset DateLoaded { get; set; }
	public DateTime DateLoadedUtc { get => DateLoaded.UtcDateTime; set => DateLoaded = new DateTimeOffset(value, TimeSpan.Zero); }
	[NotMapped]
	public DateTimeOffset? DateMigrated { get; set; }
	public DateTime? DateMigratedUtc { get => DateMigrated?.UtcDateTime; set => DateMigrated = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null; }
}
