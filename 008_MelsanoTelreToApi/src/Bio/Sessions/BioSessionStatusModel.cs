/*
 * Shapes the bio API's session and subject data. A base status model has one subclass per session
 * type, each with its own failure enum. Alongside them are the requests to start and complete
 * sessions, session and subject summaries with fuller detail models derived from them, and the
 * video identification recording and playback models. They hold data only, spread over four
 * namespaces, with the session models naming the document types through IdentificationDocuments.
 */
using System;

namespace Melsano.TelreTo.Api.Bio.Sessions {

	/// <summary>
	/// Shared by every session status; the subclasses add a Failure of their own enum type and the
	/// data of their steps.
	/// </summary>
	public class BioSessionStatusModel {
		public Guid SessionId { get; set; }
		/// <summary>
		/// Null while the session has not ended.
		/// </summary>
		public bool? Success { get; set; }
		public bool ResultDataAvailable { get; set; }
	}

	/// <summary>
	/// Liveness status carries both the face liveness step and the document capture step, each as
	/// its own info object.
	/// </summary>
	public class LivenessSessionStatusModel : BioSessionStatusModel {
		public BioLivenessFailures? Failure { get; set; }
		public FaceLivenessSessionStatusInfo FaceLivenessStatus { get; set; }
		public IdentificationDocuments.IdentificationDocumentCaptureSessionInfo IdCaptureStatus { get; set; }
	}

	/// <summary>
	/// Enrollment status adds the subject, as a text identifier and a nullable id, to the liveness
	/// and capture steps.
	/// </summary>
	public class BioEnrollmentSessionStatusModel : BioSessionStatusModel {
		public BioEnrollmentFailures? Failure { get; set; }
		public string SubjectIdentifier { get; set; }
		public Guid? SubjectId { get; set; }
		public FaceLivenessSessionStatusInfo LivenessStatus { get; set; }
		public IdentificationDocuments.IdentificationDocumentCaptureSessionInfo IdCaptureStatus { get; set; }
	}

	/// <summary>
	/// Authentication has no step info, only the subject and its failure.
	/// </summary>
	public class BioAuthenticationSessionStatusModel : BioSessionStatusModel {
		public BioAuthenticationFailures? Failure { get; set; }
		public string SubjectIdentifier { get; set; }
		public Guid? SubjectId { get; set; }
	}

	/// <summary>
	/// Both identified-subject fields may be unset; the id is nullable.
	/// </summary>
	public class BioIdentificationSessionStatusModel : BioSessionStatusModel {
		public BioIdentificationFailures? Failure { get; set; }
		public Guid? IdentifiedSubjectId { get; set; }
		public string IdentifiedSubjectIdentifier { get; set; }
	}

	/// <summary>
	/// Document capture status has no Failure member of its own.
	/// </summary>
	public class IdentificationDocumentCaptureSessionStatusModel : BioSessionStatusModel {
		public string SubjectIdentifier { get; set; }
		public IdentificationDocuments.IdentificationDocumentCaptureSessionInfo IdCaptureStatus { get; set; }
	}

	/// <summary>
	/// Extends the shared start request with enrollment options. FaceCaptureProvider and
	/// VerifyFaceIdentityExternally are nullable, so they can be left unset, while the two bool
	/// flags default to false.
	/// </summary>
	public class StartBioEnrollmentSessionRequest : StartBioSessionRequest {
		public string SubjectIdentifier { get; set; }
		public FaceCaptureProviders? FaceCaptureProvider { get; set; }
		public bool CaptureIdentificationDocument { get; set; }
		public bool DangerousOverrideIfAlreadyEnrolled { get; set; }
		public bool? VerifyFaceIdentityExternally { get; set; }
	}

	/// <summary>
	/// The subject is given as a BioSubjectReference instead of a text identifier.
	/// </summary>
	public class StartBioAuthenticationSessionRequest : StartBioSessionRequest {
		public BioSubjectReference Subject { get; set; }
		public FaceCaptureProviders? FaceCaptureProvider { get; set; }
		public bool? VerifyFaceIdentityExternally { get; set; }
	}

	/// <summary>
	/// Completes a session from its ticket string alone.
	/// </summary>
	public class CompleteBioSessionRequest {
		public string Ticket { get; set; }
	}

	/// <summary>
	/// Unlike the status model, Success is a plain bool here. Start, end and expiry dates are
	/// nullable, while the creation date is always present.
	/// </summary>
	public class BioSessionSummary {
		public Guid Id { get; set; }
		public Guid SubscriptionId { get; set; }
		public string SubjectIdentifier { get; set; }
		public BioSessionInteractionMethods InteractionMethod { get; set; }
		public BioSessionTypes SessionType { get; set; }
		public DateTimeOffset DateCreated { get; set; }
		public DateTimeOffset? DateStarted { get; set; }
		public DateTimeOffset? DateEnded { get; set; }
		public DateTimeOffset? DateExpired { get; set; }
		public bool Success { get; set; }
		public BioSessionStatus Status { get; set; }
	}

	/// <summary>
	/// Adds the optional agent id to the summary; every per-type session model derives from this
	/// class.
	/// </summary>
	public class BioSessionModel : BioSessionSummary {
		public Guid? AgentId { get; set; }
	}

	/// <summary>
	/// Document data and face data are separate references, and either may be null.
	/// </summary>
	public class BioSessionResultDataModel {
		public IdentificationDocuments.IdentificationDocumentData DocumentData { get; set; }
		public BioSessionResultFaceData FaceData { get; set; }
	}

	public class BioSessionResultFaceData {
		public BlobModel FaceImage { get; set; }
	}

	/// <summary>
	/// Provider, attempt count and result of one face liveness step.
	/// </summary>
	public class FaceLivenessSessionStatusInfo {
		public FaceLivenessProviders Provider { get; set; }
		public int AttemptCount { get; set; }
		public bool Success { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Bio.IdentificationDocuments {

	/// <summary>
	/// MatchedFace and MatchedFaceLevel are nullable and kept apart from the capture's own Success.
	/// </summary>
	public class IdentificationDocumentCaptureSessionInfo {
		public bool Success { get; set; }
		public bool? MatchedFace { get; set; }
		public int? MatchedFaceLevel { get; set; }
		public bool AcceptedWithWaivedCriteria { get; set; }
	}
}

namespace Melsano.TelreTo.Api.Bio.Subjects {

	/// <summary>
	/// Deleted is a flag here; BioSubjectModel adds DateDeleted.
	/// </summary>
	public class BioSubjectSummary {
		public Guid Id { get; set; }
		public Guid SubscriptionId { get; set; }
		public string Identifier { get; set; }
		public bool HasIdentificationDocument { get; set; }
		public DateTimeOffset DateCreated { get; set; }
		public Guid? CurrentFaceId { get; set; }
		public Guid? CurrentIdentificationDocumentId { get; set; }
		public bool Deleted { get; set; }
	}

	public class BioSubjectModel : BioSubjectSummary {
		public bool? IdentificationDocumentMatchedFace { get; set; }
		public Guid? CurrentFaceTecSubjectId { get; set; }
		public DateTimeOffset? DateDeleted { get; set; }
	}

	public class BioSubjectFaceModel {
		public DateTimeOffset Date { get; set; }
		public BlobModel FaceImage { get; set; }
	}

	/// <summary>
	/// Every image, the file, the enrollment date, the fields and the match result are reference or
	/// nullable types, so each may be absent.
	/// </summary>
	public class BioSubjectIdentificationDocumentModel {
		public DateTimeOffset? EnrollmentDate { get; set; }
		public BlobModel FrontImage { get; set; }
		public BlobModel BackImage { get; set; }
		public BlobModel FaceCropImage { get; set; }
		public BlobModel File { get; set; }
		public IdentificationDocuments.IdentificationDocumentFields Fields { get; set; }
		public bool? MatchedSubjectFace { get; set; }
	}

	/// <summary>
	/// Lists subjects page by page with a Guid cursor and adds no fields of its own.
	/// </summary>
	public class ListBioSubjectsPaginatedRequest : PaginatedListByCursorParams<Guid> {
	}
}

namespace Melsano.TelreTo.Api.Bio.VideoIdentifications {

	/// <summary>
	/// Status of the recording step of a video identification; the site extends it with the
	/// processed-frame report.
	/// </summary>
	public class VideoIdentificationRecordingInfo {
		/// <summary>
		/// The recording's SHA-256 as a string; the duration and frame figures below are nullable.
		/// </summary>
		public string Sha256 { get; set; }
		public TimeSpan? Duration { get; set; }
		public int? FramesAnalyzedCount { get; set; }
		public double? FramesAverageMatchLevel { get; set; }
		public double? FramesAverageNormalizedMatchLevel { get; set; }
	}

	/// <summary>
	/// Where the recorded video can be played; the link expires after the configured
	/// VideoPlaybackUrlExpiration.
	/// </summary>
	public class VideoIdentificationPlaybackModel {
		/// <summary>
		/// A single URL string.
		/// </summary>
		public string Url { get; set; }
	}
}
