/*
 * Records one biometric enrollment attempt for Entity Framework. Each provider, verification
 * result, identifier format and failure is exposed as a nullable enum for code to use, and is
 * persisted through a paired string column that converts to and from that enum with EnumEncoding.
 * The enum properties are NotMapped, so only the code strings reach the database, and setting
 * either side changes the same enum value. On success, the session links to the enrolled subject
 * by ID.
 */
#nullable disable

using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A session for enrollment of a new subject for biometric authentication.
/// </summary>
public class BioEnrollmentSession : BioSession, IFaceLivenessSession, IFaceIdentityVerificationSession
{
	public override BioSessionTypes Type => BioSessionTypes.Enrollment;

	[NotMapped]
	public FaceLivenessProviders? FaceLivenessProvider { get; set; }

	[MaxLength(8)]
	[Column("FaceLivenessProviderCode")]
	public string? FaceLivenessProviderCode
	{
		// A null enum writes a null column; otherwise EnumEncoding supplies the code, which has to
		// fit the MaxLength of 8.
		get => FaceLivenessProvider.HasValue ? EnumEncoding.GetCode(FaceLivenessProvider.Value) : null;
		set => FaceLivenessProvider = value == null ? null : EnumEncoding.GetValue<FaceLivenessProviders>(value);
	}

	[NotMapped]
	public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }

	[MaxLength(5)]
	[Column("FaceIdentityVerificationProviderCode")]
	public string? FaceIdentityVerificationProviderCode
	{
		get => FaceIdentityVerificationProvider.HasValue ? EnumEncoding.GetCode(FaceIdentityVerificationProvider.Value) : null;
		// The stored code is trimmed before lookup, so a value read back with trailing spaces
		// still resolves.
		set => FaceIdentityVerificationProvider = value == null ? null : EnumEncoding.GetValue<FaceIdentityVerificationProviders>(value.Trim());
	}

	[NotMapped]
	public FaceIdentityVerificationResults? FaceIdentityVerificationResult { get; set; }

	[MaxLength(8)]
	[Column("FaceIdentityVerificationResultCode")]
	public string? FaceIdentityVerificationResultCode
	{
		get => FaceIdentityVerificationResult.HasValue ? EnumEncoding.GetCode(FaceIdentityVerificationResult.Value) : null;
		set => FaceIdentityVerificationResult = value == null ? null : EnumEncoding.GetValue<FaceIdentityVerificationResults>(value.Trim());
	}

	[NotMapped]
	public BioSubjectIdentifierFormats? SubjectIdentifierFormat { get; set; }

	[MaxLength(5)]
	public string? SubjectIdentifierFormatCode
	{
		get => SubjectIdentifierFormat.HasValue ? EnumEncoding.GetCode(SubjectIdentifierFormat.Value) : null;
		// An empty string reads back as no format here, as null does.
		set => SubjectIdentifierFormat = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<BioSubjectIdentifierFormats>(value!);
	}

	public bool OverrideIfAlreadyEnrolled { get; set; }

	/// <summary>
	/// Gets/sets the ID of the subject, if the enrollment was successful.
	/// </summary>
	public Guid? EnrolledSubjectId { get; set; }

	/// <summary>
	/// Gets the subject, if the enrollment was successful.
	/// </summary>
	public BioSubject? EnrolledSubject { get; set; }

	[NotMapped]
	public BioEnrollmentFailures? Failure { get; set; }

	[Required]
	[MaxLength(8)]
	[Column("EnrollmentFailureCode")]
	public string FailureCode
	{
		get => Failure.HasValue ? EnumEncoding.GetCode(Failure.Value) : string.Empty;

		// The column is Required, so the getter writes an empty string when there is no failure,
		// and this setter turns an empty or whitespace value back into null. For example, Failure
		// null is stored as "" and reads back as Failure null.
		set => Failure = string.IsNullOrWhiteSpace(value) ? null : EnumEncoding.GetValue<BioEnrollmentFailures>(value.Trim());
	}
}
