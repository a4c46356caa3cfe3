/*
 * Declares the asynchronous biometric operations of the client, grouped as sessions, subjects,
 * enrollments, authentications, identifications, identification documents, video identifications,
 * faces and a paginated subject listing. It extends ITagHandler, so WithTags yields another
 * IRestBioService, and TelreToServiceFactory.GetBioService returns a TelreToService through this
 * interface. Each session kind follows one pattern: a Start call taking a request and an optional
 * subscriptionId returns a StartBioSessionResponse, its status is read by Guid session id, and a
 * Complete call takes a string ticket instead of an id. Every method here accepts an optional
 * CancellationToken.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Applications;
using Melsano.TelreTo.Api.Bio.Authentications;
using Melsano.TelreTo.Api.Bio.Enrollments;
using Melsano.TelreTo.Api.Bio.Faces;
using Melsano.TelreTo.Api.Bio.Identifications;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Api.Bio.Subjects;
using Melsano.TelreTo.Api.Bio.VideoIdentifications;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Api.Documents;
using Melsano.TelreTo.Api.FileValidation;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.Spa.Api;
using Melsano.Spa.Api.ApplicationKeys;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Defines all methods supported by the Bio from TelreTo.
    /// </summary>
    public interface IRestBioService : ITagHandler<IRestBioService>
    {
        // ===== Sessions ======
        Task<StartBioSessionResponse> StartLivenessSessionAsync(StartLivenessSessionRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// Reads status by the session's Guid; unlike the Start call it takes no subscriptionId,
        /// and it returns the same model type as the Complete call below.
        /// </summary>
        Task<LivenessSessionStatusModel> GetLivenessSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Identifies the session by a string ticket rather than its Guid, returning the same
        /// status model as the lookup above.
        /// </summary>
        Task<LivenessSessionStatusModel> CompleteLivenessSessionAsync(string ticket, CancellationToken cancellationToken = default);
        /// <summary>
        /// Enrollment repeats the liveness triad with its own request and status types; the
        /// authentication, identification, identification-document and video-identification groups
        /// below follow the same three-call shape.
        /// </summary>
        Task<StartBioSessionResponse> StartEnrollmentSessionAsync(StartBioEnrollmentSessionRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        Task<BioEnrollmentSessionStatusModel> GetEnrollmentSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default);
        Task<BioEnrollmentSessionStatusModel> CompleteEnrollmentSessionAsync(string ticket, CancellationToken cancellationToken = default);
        Task<StartBioSessionResponse> StartAuthenticationSessionAsync(StartBioAuthenticationSessionRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        Task<BioAuthenticationSessionStatusModel> GetAuthenticationSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default);
        Task<BioAuthenticationSessionStatusModel> CompleteAuthenticationSessionAsync(string ticket, CancellationToken cancellationToken = default);
        Task<StartBioSessionResponse> StartIdentificationSessionAsync(StartBioIdentificationSessionRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        Task<BioIdentificationSessionStatusModel> GetIdentificationSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default);
        Task<BioIdentificationSessionStatusModel> CompleteIdentificationSessionAsync(string ticket, CancellationToken cancellationToken = default);
        Task<StartBioSessionResponse> StartIdentificationDocumentCaptureSessionAsync(StartIdentificationDocumentCaptureSessionRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        Task<IdentificationDocumentCaptureSessionStatusModel> GetIdentificationDocumentCaptureSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default);
        Task<IdentificationDocumentCaptureSessionStatusModel> CompleteIdentificationDocumentCaptureSessionAsync(string ticket, CancellationToken cancellationToken = default);
        Task<StartBioSessionResponse> StartVideoIdentificationSessionAsync(StartVideoIdentificationSessionRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        Task<VideoIdentificationSessionStatusModel> GetVideoIdentificationSessionStatusAsync(Guid sessionId, CancellationToken cancellationToken = default);
        Task<VideoIdentificationSessionStatusModel> CompleteVideoIdentificationSessionAsync(string ticket, CancellationToken cancellationToken = default);
        /// <summary>
        /// Not specific to one session kind: any session Guid yields the shared
        /// BioSessionResultDataModel.
        /// </summary>
        Task<BioSessionResultDataModel> GetSessionResultDataAsync(Guid sessionId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Hands an open Stream to the caller, who is responsible for disposing it after reading
        /// the report.
        /// </summary>
        Task<Stream> OpenResultReportAsync(Guid sessionId, CancellationToken cancellationToken = default);
        /// <summary>
        /// The session as its own session type (BioLivenessSessionModel, ...), read by its SessionType.
        /// </summary>
        Task<BioSessionModel> GetSessionDetailsAsync(Guid sessionId, CancellationToken cancellationToken = default);

        // ===== Subjects ======
        Task<BioSubjectModel> GetSubjectByIdAsync(Guid subjectId, CancellationToken cancellationToken = default);
        /// <summary>
        /// The only lookup here with a nullExpected flag, defaulting to false, and the only subject
        /// query scoped by an optional subscriptionId; the other lookups take a Guid.
        /// </summary>
        Task<BioSubjectModel> GetSubjectByIdentifierAsync(string identifier, Guid? subscriptionId = default, bool nullExpected = false, CancellationToken cancellationToken = default);
        /// <summary>
        /// Fetches an identification document by its own Guid, while the next method reaches the
        /// same model type through a subject's Guid.
        /// </summary>
        Task<BioSubjectIdentificationDocumentModel> GetIdentificationDocumentByIdAsync(Guid documentId, CancellationToken cancellationToken = default);
        Task<BioSubjectIdentificationDocumentModel> GetIdentificationDocumentBySubjectIdAsync(Guid subjectId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Faces are reached only through the subject's Guid; this interface has no lookup by face
        /// id.
        /// </summary>
        Task<BioSubjectFaceModel> GetFaceBySubjectIdAsync(Guid subjectId, CancellationToken cancellationToken = default);

        // ===== Enrollments ======
        Task<BioEnrollmentResponse> EnrollAsync(BioEnrollmentRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// Takes the same request as EnrollAsync but returns a BioEnrollmentStatusModel instead of
        /// a BioEnrollmentResponse; progress is then read with either GetEnrollStatusAsync
        /// overload.
        /// </summary>
        Task<BioEnrollmentStatusModel> StartEnrollAsync(BioEnrollmentRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// Status by a query URL string, for callers holding a URL rather than the enrollment Guid.
        /// </summary>
        Task<BioEnrollmentStatusModel> GetEnrollStatusAsync(string queryUrl, CancellationToken cancellationToken = default);
        /// <summary>
        /// Same status model, keyed by the enrollment's Guid.
        /// </summary>
        Task<BioEnrollmentStatusModel> GetEnrollStatusAsync(Guid enrollmentId, CancellationToken cancellationToken = default);

        // ===== Authentications ======
        Task<BioAuthenticationResponse> AuthenticateAsync(BioAuthenticationRequest request, CancellationToken cancellationToken = default);

        // ===== Identifications ======
        Task<BioIdentificationResponse> IdentifyAsync(BioIdentificationRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        /// <summary>
        /// Mirrors the enrollment pair: same request as IdentifyAsync, returning a status model
        /// whose progress is then read by query URL or by identification Guid.
        /// </summary>
        Task<BioIdentificationStatusModel> StartIdentificationAsync(BioIdentificationRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
        Task<BioIdentificationStatusModel> GetIdentificationStatusAsync(string queryUrl, CancellationToken cancellationToken = default);
        Task<BioIdentificationStatusModel> GetIdentificationStatusAsync(Guid identificationId, CancellationToken cancellationToken = default);

        // ===== IdentificationDocuments ======
        Task<IdentificationDocumentFaceMatchingResponse> MatchIdentificationDocumentToFaceAsync(IdentificationDocumentFaceMatchingRequest request, CancellationToken cancellationToken = default);

        // ===== VideoIdentifications ======
        Task<VideoIdentificationPlaybackModel> GetVideoIdentificationPlaybackAsync(Guid videoIdentificationSessionId, CancellationToken cancellationToken = default);

        // ===== Faces ======
        Task<FaceMatchingResponse> MatchFacesAsync(FaceMatchingRequest request, CancellationToken cancellationToken = default);

        // ===== Lists ======
        Task<PaginatedSearchResponse<BioSubjectSummary>> ListSubjectsPaginatedAsync(ListBioSubjectsPaginatedRequest request, Guid? subscriptionId = default, CancellationToken cancellationToken = default);
    }
}
