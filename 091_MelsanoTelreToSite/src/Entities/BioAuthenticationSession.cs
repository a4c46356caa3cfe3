#nullable disable

using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A session authenticating an enrolled subject by face (columns as the Postgres model snapshot has them).
/// </summary>
public class BioAuthenticationSession : BioSession, IFaceLivenessSession, IFaceIdentityVerificationSession
{
	public override BioSessionTypes Type => BioSessionTypes.Authentication;

	[Column("AuthenticationSubjectId")]
	public Guid SubjectId { get; set; }
	public BioSubject Subject { get; set; }

	/// <summary>
	/// The match level of the face authentication, read with FaceAuthenticationProvider.
	/// </summary>
	[Column("AuthenticationMatchLevel")]
	public int? MatchLevel { get; set; }

	/// <summary>
	/// The manual validation a no-match sent the session to, if any.
	/// </summary>
	public BioManualValidation ManualValidation { get; set; }

	[NotMapped]
	public FaceAuthenticationProviders? FaceAuthenticationProvider { get; set; }

	[MaxLength(8)]
	public string FaceAuthenticationProviderCode
	{
		get => FaceAuthenticationProvider.HasValue ? EnumEncoding.GetCode(FaceAuthenticationProvider.Value) : null;
		set => FaceAuthenticationProvider = value == null ? null : EnumEncoding.GetValue<FaceAuthenticationProviders>(value.Trim());
	}

	[NotMapped]
	public FaceLivenessProviders? FaceLivenessProvider { get; set; }

	[MaxLength(8)]
	[Column("FaceLivenessProviderCode")]
	public string FaceLivenessProviderCode
	{
		get => FaceLivenessProvider.HasValue ? EnumEncoding.GetCode(FaceLivenessProvider.Value) : null;
		set => FaceLivenessProvider = value == null ? null : EnumEncoding.GetValue<FaceLivenessProviders>(value);
	}

	[NotMapped]
	public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }

	[MaxLength(5)]
	[Column("FaceIdentityVerificationProviderCode")]
	public string FaceIdentityVerificationProviderCode
	{
		get => FaceIdentityVerificationProvider.HasValue ? EnumEncoding.GetCode(FaceIdentityVerificationProvider.Value) : null;
		set => FaceIdentityVerificationProvider = value == null ? null : EnumEncoding.GetValue<FaceIdentityVerificationProviders>(value.Trim());
	}

	[NotMapped]
	public FaceIdentityVerificationResults? FaceIdentityVerificationResult { get; set; }

	[MaxLength(8)]
	[Column("FaceIdentityVerificationResultCode")]
	public string FaceIdentityVerificationResultCode
	{
		get => FaceIdentityVerificationResult.HasValue ? EnumEncoding.GetCode(FaceIdentityVerificationResult.Value) : null;
		set => FaceIdentityVerificationResult = value == null ? null : EnumEncoding.GetValue<FaceIdentityVerificationResults>(value.Trim());
	}

	/// <summary>
	/// When the face does not match, verify the identity with the external provider instead of failing.
	/// </summary>
	public bool VerifyFaceIdentityExternallyOnNoMatch { get; set; }

	public bool UsedLowQualityMatching { get; set; }

	public int? UsedLowerMatchLevel { get; set; }

	[NotMapped]
	public BioAuthenticationFailures? Failure { get; set; }

	/// <summary>
	/// The column is required, so "no failure" is stored as an empty string.
	/// </summary>
	[Required]
	[MaxLength(8)]
	[Column("AuthenticationFailureCode")]
	public string FailureCode
	{
		get => Failure.HasValue ? EnumEncoding.GetCode(Failure.Value) : string.Empty;
		set => Failure = string.IsNullOrWhiteSpace(value) ? null : EnumEncoding.GetValue<BioAuthenticationFailures>(value.Trim());
	}
}
