#nullable disable

using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// One launch of the FaceTec v10 SDK within a bio session (the action and its round trips).
/// </summary>
public class FaceTecLaunchInfo
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	public Guid BioSessionId { get; set; }
	public BioSession BioSession { get; set; }

	[NotMapped]
	public FaceTecV10SdkActions Action { get; set; }

	[Required, MaxLength(3)]
	public string ActionCode
	{
		get => EnumEncoding.GetCode(Action);
		set => Action = EnumEncoding.GetValue<FaceTecV10SdkActions>(value);
	}

	/// <summary>
	/// The launch id the FaceTec server gave, once known.
	/// </summary>
	public Guid? LaunchId { get; set; }

	public bool HasHistoryData { get; set; }

	public int RoundTrips { get; set; }

	public Guid? SessionId { get; set; }
	public FaceTecSession Session { get; set; }
}

/// <summary>
/// The hash of a request blob already sent in a launch, to refuse replays.
/// </summary>
public class FaceTecReplayCheck
{
	[Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	public Guid LaunchInfoId { get; set; }
	public FaceTecLaunchInfo LaunchInfo { get; set; }

	[Required, MaxLength(64)]
	public string Sha256Hash { get; set; }

	public DateTime DateCreatedUtc { get; set; }

	[NotMapped]
	public DateTimeOffset DateCreated { get => new DateTimeOffset(DateCreatedUtc, TimeSpan.Zero); set => DateCreatedUtc = value.UtcDateTime; }
}
