/*
 * Gives each session type its own model on top of BioSessionModel, each adding the provider
 * choices, the failure enum and the results its steps produce. Liveness, enrollment, video
 * identification and document capture implement the document-capture interface. All types except
 * document capture and document face matching implement the liveness interface. Code that works
 * through an interface therefore sees one shape across several session types.
 */
using System;

namespace Melsano.TelreTo.Api.Bio.Sessions {

	// One model per session type (BioSessionModel.SessionType tells which), as the site's
	// dashboard gives them and the client's BioSessionModelConverter reads them. The site fills the
	// liveness and document-capture parts through their interfaces.

	public class BioLivenessSessionModel : BioSessionModel, IFaceLivenessSessionModel, IBioIdentificationDocumentCaptureSessionModel {
		/// <summary>
		/// Provider choices are nullable, so a session may record none.
		/// </summary>
		public FaceLivenessProviders? FaceLivenessProvider { get; set; }
		public bool? MatchFaceToDocument { get; set; }
		public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
		public BioLivenessFailures? Failure { get; set; }
	}

	/// <summary>
	/// Enrollment carries the most data: besides both capture parts it records the enrolled
	/// subject, its face image id and blob version, and the external identity verification provider
	/// and result.
	/// </summary>
	public class BioEnrollmentSessionModel : BioSessionModel, IFaceLivenessSessionModel, IBioIdentificationDocumentCaptureSessionModel {
		public FaceLivenessProviders? FaceLivenessProvider { get; set; }
		public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
		public BioEnrollmentFailures? Failure { get; set; }
		public Guid? EnrolledSubjectId { get; set; }
		/// <summary>
		/// Plain bool, false when not set.
		/// </summary>
		public bool OverrideIfAlreadyEnrolled { get; set; }
		public bool? MatchFaceToDocument { get; set; }
		public Guid? EnrolledSubjectFaceImageId { get; set; }
		public int? EnrolledSubjectFaceImageBlobVersion { get; set; }
		public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }
		public FaceIdentityVerificationResults? FaceIdentityVerificationResult { get; set; }
	}

	/// <summary>
	/// Authentication adds the subject and the external identity verification, with
	/// VerifyFaceIdentityExternallyOnNoMatch as a plain bool.
	/// </summary>
	public class BioAuthenticationSessionModel : BioSessionModel, IFaceLivenessSessionModel {
		public FaceLivenessProviders? FaceLivenessProvider { get; set; }
		public FaceAuthenticationProviders? FaceAuthenticationProvider { get; set; }
		public BioAuthenticationFailures? Failure { get; set; }
		public Guid? SubjectId { get; set; }
		public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }
		public FaceIdentityVerificationResults? FaceIdentityVerificationResult { get; set; }
		public bool VerifyFaceIdentityExternallyOnNoMatch { get; set; }
	}

	public class BioIdentificationSessionModel : BioSessionModel, IFaceLivenessSessionModel {
		public FaceLivenessProviders? FaceLivenessProvider { get; set; }
		public BioIdentificationFailures? Failure { get; set; }
		public Guid? IdentifiedSubjectId { get; set; }
	}

	public class BioIdentificationDocumentCaptureSessionModel : BioSessionModel, IBioIdentificationDocumentCaptureSessionModel {
		public bool? MatchFaceToDocument { get; set; }
		public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
	}

	/// <summary>
	/// Implements neither capture interface. MinMatchLevel is always present, while
	/// ResultMatchLevel is nullable.
	/// </summary>
	public class BioIdentificationDocumentFaceMatchingSessionModel : BioSessionModel {
		public IdentificationDocumentFaceMatchingProviders? Provider { get; set; }
		public Guid? SubjectFaceImageId { get; set; }
		public Guid? FaceMapId { get; set; }
		public Guid? IdentificationDocumentId { get; set; }
		public int MinMatchLevel { get; set; }
		public int? ResultMatchLevel { get; set; }
		public DocumentFaceMatchingFailures? Failure { get; set; }
	}

	/// <summary>
	/// Carries both capture parts plus the recorded video's data: flag, duration, content type,
	/// version, digest and length. Of these, only duration and length are nullable.
	/// </summary>
	public class BioVideoIdentificationSessionModel : BioSessionModel, IFaceLivenessSessionModel, IBioIdentificationDocumentCaptureSessionModel {
		public FaceLivenessProviders? FaceLivenessProvider { get; set; }
		public bool? MatchFaceToDocument { get; set; }
		public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
		public VideoIdentificationFailures? Failure { get; set; }
		public bool RecordedVideo { get; set; }
		public TimeSpan? RecordedVideoDuration { get; set; }
		public string RecordedVideoContentType { get; set; }
		public int RecordedVideoVersion { get; set; }
		public string RecordedVideoDigest { get; set; }
		public int? RecordedVideoLength { get; set; }
	}
}
