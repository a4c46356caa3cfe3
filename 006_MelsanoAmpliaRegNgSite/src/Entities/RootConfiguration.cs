/*
 * Holds root-level settings, scoped to the root subscription, that pick a liveness type for the
 * presential, videoconference and pre-validation flows. Each choice is an unmapped nullable enum
 * paired with a code column of up to eight characters that converts it in both directions.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class RootConfiguration : IEntity
{
	[Key]
	[DatabaseGenerated(DatabaseGeneratedOption.None)]
	public Guid Id { get; set; }

	[NotMapped]
	public EntityTypes EntityType => EntityTypes.RootConfiguration;

	[NotMapped]
	public SubscriptionSpecifier SubscriptionSpecifier => SubscriptionSpecifier.Root;

	[NotMapped]
	public LivenessTypes? PresentialLivenessType { get; set; }

	[MaxLength(8)]
	public string? PresentialLivenessTypeCode
	{
		get => PresentialLivenessType.HasValue ? EnumEncoding.GetCode(PresentialLivenessType.Value) : null;
		// A null code leaves the type unset; the other two code properties handle null the same
		// way.
		set => PresentialLivenessType = value == null ? null : EnumEncoding.GetValue<LivenessTypes>(value);
	}

	[NotMapped]
	public LivenessTypes? VideoconferenceLivenessType { get; set; }

	[MaxLength(8)]
	public string? VideoconferenceLivenessTypeCode
	{
		get => VideoconferenceLivenessType.HasValue ? EnumEncoding.GetCode(VideoconferenceLivenessType.Value) : null;
		set => VideoconferenceLivenessType = value == null ? null : EnumEncoding.GetValue<LivenessTypes>(value);
	}

	[NotMapped]
	public LivenessTypes? PreValidationLivenessType { get; set; }

	[MaxLength(8)]
	public string? PreValidationLivenessTypeCode
	{
		get => PreValidationLivenessType.HasValue ? EnumEncoding.GetCode(PreValidationLivenessType.Value) : null;
		set => PreValidationLivenessType = value == null ? null : EnumEncoding.GetValue<LivenessTypes>(value);
	}

	/// <summary>
	/// A constant Guid that code can use to find or create the root configuration record by a known
	/// key.
	/// </summary>
	public static readonly Guid FixedId = new Guid("A0000000-0000-0000-0000-000000000001");
}
