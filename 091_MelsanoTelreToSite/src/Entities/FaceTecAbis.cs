#nullable disable

using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A subscription's database (group) on the FaceTec ABIS server; one per type (columns as the Postgres migrations have them).
/// </summary>
public class FaceTecAbisDatabase
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	public Guid SubscriptionId { get; set; }
	public Subscription Subscription { get; set; }

	[NotMapped]
	public FaceTecAbisDatabaseTypes Type { get; set; }

	public DateTimeOffset DateCreated { get; set; }

	[Required, MaxLength(8)]
	public string TypeCode
	{
		get => EnumEncoding.GetCode(Type);
		set => Type = EnumEncoding.GetValue<FaceTecAbisDatabaseTypes>(value);
	}

	public DateTime DateCreatedUtc { get; set; }

	/// <summary>
	/// Null until the database was created on the ABIS server.
	/// </summary>
	public DateTime? DateInitializedUtc { get; set; }

	[NotMapped]
	public DateTimeOffset? DateInitialized { get => DateInitializedUtc.HasValue ? new DateTimeOffset(DateInitializedUtc.Value, TimeSpan.Zero) : null; set => DateInitializedUtc = value?.UtcDateTime; }

	[NotMapped]
	public bool Initialized => DateInitializedUtc != null;

	/// <summary>
	/// The group searched on the ABIS server: one per database row.
	/// </summary>
	[NotMapped]
	public string SearchGroupName => Id.ToString("N");

	public List<FaceTecAbisRecord> Records { get; set; }
}

/// <summary>
/// A face enrolled in an ABIS database by an enrollment session.
/// </summary>
public class FaceTecAbisRecord
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	public Guid DatabaseId { get; set; }
	public FaceTecAbisDatabase Database { get; set; }

	public Guid EnrollmentSessionId { get; set; }
	public BioSession EnrollmentSession { get; set; }

	public Guid? BioSubjectId { get; set; }
	public BioSubject BioSubject { get; set; }

	/// <summary>
	/// Null until the face was enrolled on the ABIS server.
	/// </summary>
	public DateTime? DateEnrolledUtc { get; set; }

	[NotMapped]
	public DateTimeOffset? DateEnrolled { get => DateEnrolledUtc.HasValue ? new DateTimeOffset(DateEnrolledUtc.Value, TimeSpan.Zero) : null; set => DateEnrolledUtc = value?.UtcDateTime; }

	public List<FaceTecAbisMatch> Matches { get; set; }
}

/// <summary>
/// A candidate the ABIS server returned for a bio session's face.
/// </summary>
public class FaceTecAbisMatch
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	public Guid BioSessionId { get; set; }
	public BioSession BioSession { get; set; }

	public Guid RecordId { get; set; }
	public FaceTecAbisRecord Record { get; set; }

	public DateTime DateUtc { get; set; }

	[NotMapped]
	public DateTimeOffset Date { get => new DateTimeOffset(DateUtc, TimeSpan.Zero); set => DateUtc = value.UtcDateTime; }

	public int MatchLevel { get; set; }
}
