/*
 * Runs face identity verification through FortFaceService and maps the returned identity rank to a
 * result on the session. An HTTP 400 from FortFace is logged and becomes BadImage instead of an
 * error, and every other exception propagates to the caller.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FortFace;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Net;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Bio.FaceIdentityVerification;

public class FortFaceFaceIdentityVerificationService(ILogger<FortFaceFaceIdentityVerificationService> logger,
    IOptions<BioConfig> bioConfig,
    IOptions<FortFaceConfig> fortFaceConfig,
    FortFaceService fortFaceService) : BrazilianFaceIdentityVerificationServiceBase
{
    public override FaceIdentityVerificationProviders Provider => FaceIdentityVerificationProviders.FortFace;

    public override void EnsureProviderEnabled()
    {
        fortFaceConfig.Value.CheckEnabled();
    }

    public override async Task ProcessFaceIdentityVerificationAsync<T>(Subscription sub, T session, BlobModel faceImage)
    {
        try
        {
            var fortFaceSession = await fortFaceService.ProcessFaceIdentityVerificationAsync(session, faceImage);
            // IdentityRank is assumed to be set; a null value makes .Value throw.
            session.FaceIdentityVerificationResult = ResultFromFortFaceRank(sub, fortFaceSession.IdentityRank!.Value);
        }
        catch (FortFaceHttpException e) when (e.ResponseStatusCode == HttpStatusCode.BadRequest)
        {
            session.FaceIdentityVerificationResult = FaceIdentityVerificationResults.BadImage;
            logger.LogError(e, "Error processing FortFace identity verification, setting result as BadImage for BioSession: {BioSessionId}", session.Id);
            return;
        }
    }

    /// <summary>
    /// Order matters here: the good threshold is checked first, so a rank of exactly 500 counts as
    /// MissingImage only when it is below the good rank. With a good rank of 700 and an uncertain
    /// rank of 400, a rank of 800 gives Good, 500 gives MissingImage, 450 gives Uncertain and 300
    /// gives NoMatch.
    /// </summary>
    private FaceIdentityVerificationResults ResultFromFortFaceRank(Subscription sub, int rank)
    {
        if (rank >= (sub.FortFaceGoodMatchMinRank ?? bioConfig.Value.FortFaceGoodMatchMinRank))
            return FaceIdentityVerificationResults.Good;

        if (rank == 500)
            return FaceIdentityVerificationResults.MissingImage;

        if (rank >= (sub.FortFaceUncertainMatchMinRank ?? bioConfig.Value.FortFaceUncertainMatchMinRank))
            return FaceIdentityVerificationResults.Uncertain;

        return FaceIdentityVerificationResults.NoMatch;
    }
}
