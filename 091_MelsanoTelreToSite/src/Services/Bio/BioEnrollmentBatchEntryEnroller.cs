using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Enrollments;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// Enrolls a batch entry.
/// </summary>
public class BioEnrollmentBatchEntryEnroller : IBioEnrollmentBatchEntryEnroller
{
	private readonly BioEnrollmentService enrollmentService;

	/// <summary>
	/// Initializes the enroller with the specialized session service it delegates to
	/// (the same pipeline the single-enrollment API uses).
	/// </summary>
	public BioEnrollmentBatchEntryEnroller(BioEnrollmentService enrollmentService)
	{
		this.enrollmentService = enrollmentService;
	}

	/// <inheritdoc />
	public Task<BioEnrollmentSession> CreateSessionAsync(BioEnrollmentRequest request)
	{
		// Batch entries get their sessions from the same service as single enrollments, so session
		// rules stay the same.
		return enrollmentService.CreateEnrollmentSessionAsync(request);
	}

	/// <inheritdoc />
	public Task<BioEnrollmentSession> EnrollAsync(BioEnrollmentSession session, BlobModel faceImage)
	{
		// Shares the single-enrollment pipeline, and the entry's own face image
		// doubles as the liveness face.
		return enrollmentService.ProcessEnrollmentAsync(session, faceImage, isTestOnly: false, reuseBiometricsAsLivenessFace: true);
	}
}
