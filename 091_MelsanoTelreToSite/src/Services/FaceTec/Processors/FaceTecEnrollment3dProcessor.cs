/*
 * Handles Enrollment3d face-scan requests by reusing the generic face-scan pipeline and adding
 * checks specific to enrollment. It first applies the shared liveness validation. It then settles
 * which subject identifier the request applies to, taking it from the bio session when one exists
 * and otherwise from the request. It looks that subject up through FaceTecService and refuses to
 * enroll a subject that is already known, unless the bio session allows overriding. The chosen
 * identifier is written to context.SubjectIdentifier for later stages to read.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Enroll;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.Extensions.Logging;

namespace Melsano.TelreTo.Site.Services.FaceTec.Processors;

public class FaceTecEnrollment3dProcessor :
    FaceTecFaceScanProcessor<
        FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecEnrollment3dRequest, FaceTecEnrollment3dResponse>,
        FaceTecServerLiveness3dResponse,
        FaceTecEnrollment3dRequest,
        FaceTecFaceScanAttemptStorageData,
        FaceTecEnrollment3dResponse>
{
    public FaceTecEnrollment3dProcessor(ILogger<FaceTecEnrollment3dProcessor> logger, ITimeProvider timeProvider, FaceTecService faceTecService, FaceTecRepository faceTecRepository, FaceTecReplayCheckService replayCheckService, BioService bioService, BioSessionsRepository bioSessionsRepository, FaceTecServerClient faceTecServerClient)
        : base(logger, timeProvider, faceTecService, faceTecRepository, replayCheckService, bioService, bioSessionsRepository, faceTecServerClient)
    {
    }

    public override Melsano.TelreTo.Api.FaceTecSessionTypes SessionType => Melsano.TelreTo.Api.FaceTecSessionTypes.Enrollment3d;

    public override async Task ValidateAndPrepareContextAsync(
        FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecEnrollment3dRequest, FaceTecEnrollment3dResponse> context)
    {
        // Base validation runs first, so a malformed liveness request fails before any subject
        // lookup happens.
        await base.ValidateAndPrepareContextAsync(context);

        // Stays false when there is no bio session, so direct requests can never replace an
        // existing enrollment.
        var overrideIfAlreadyEnrolled = false;
        if (context.BioSession is not null)
        {
            // The session is read as a BioEnrollmentSession only to reach its
            // OverrideIfAlreadyEnrolled flag.
            var bioSession = context.GetRequiredBioSession<Melsano.TelreTo.Site.Entities.BioEnrollmentSession>();
            // A null request identifier defers to the session. A non-null one must equal the
            // session's identifier, or the request is rejected.
            if (context.Request.SubjectIdentifier is not null && context.Request.SubjectIdentifier != context.BioSession.SubjectIdentifier)
            {
                throw new InvalidOperationException();
            }
            overrideIfAlreadyEnrolled = bioSession.OverrideIfAlreadyEnrolled;
        }
        
        // The session identifier takes priority. For example, session "A" with request null gives
        // "A", and no session with request "B" gives "B".
        context.SubjectIdentifier = context.BioSession?.SubjectIdentifier ?? context.Request.SubjectIdentifier;

        var faceTecSubject = await this.FaceTecService.GetSubjectByIdentifierAsync(context.SubjectIdentifier);
        // An existing subject blocks enrollment unless the bio session set the override flag.
        if (faceTecSubject is not null && !overrideIfAlreadyEnrolled)
        {
            throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.SubjectAlreadyEnrolled, $"Subject with identifier '{context.SubjectIdentifier}' already enrolled on current subscription");
        }
    }
}
