/*
 * Runs a 3D-to-3D face match as one kind of FaceTec face-scan processing. The shared base pipeline
 * validates the request, and this class adds loading of the match data. It then sends the client's
 * face scan together with the face map to match against to the FaceTec server. The server's match
 * level is copied into both the client response and the stored attempt data. After the database
 * save, when both an old and a new face map hold a blob, the old blob is deleted.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.Services.Bio;

namespace Melsano.TelreTo.Site.Services.FaceTec.Processors
{
    /// <summary>
    /// Plugs the match request and response types into the generic face-scan pipeline, reusing the
    /// liveness server response type for the server reply.
    /// </summary>
    public class FaceTecMatch3d3dProcessor : FaceTecFaceScanProcessor<
        FaceTecRequestContext<
            FaceTecServerLiveness3dResponse,
            FaceTecMatch3d3dRequest,
            FaceTecMatch3d3dResponse
        >,
        FaceTecServerLiveness3dResponse,
        FaceTecMatch3d3dRequest,
        FaceTecMatch3d3dAttemptStorageData,
        FaceTecMatch3d3dResponse>
    {
        public FaceTecMatch3d3dProcessor(
            ILogger<FaceTecMatch3d3dProcessor> logger,
            ITimeProvider timeProvider,
            FaceTecService faceTecService,
            FaceTecRepository faceTecRepository,
            FaceTecReplayCheckService replayCheckService,
            BioService bioService,
            BioSessionsRepository bioSessionsRepository,
            FaceTecServerClient faceTecServerClient)
                : base(
                    logger,
                    timeProvider,
                    faceTecService,
                    faceTecRepository,
                    replayCheckService,
                    bioService,
                    bioSessionsRepository,
                    faceTecServerClient
                )
        {
        }

        /// <summary>
        /// Base validation runs first so the context is prepared; match data for the bio session is
        /// then loaded, and SendRequestAsync later reads context.FaceMapToMatch from it.
        /// </summary>
        public async override Task ValidateAndPrepareContextAsync(FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecMatch3d3dRequest, FaceTecMatch3d3dResponse> context)
        {
            await base.ValidateAndPrepareContextAsync(context);
            await FaceTecService.LoadMatch3dContextDataAsync(context, context.BioSession);
        }

        /// <summary>
        /// Called by the base pipeline after the save succeeds. Cleanup happens only when there is
        /// a subject, the server reported success, and both a previous and a new face map carry a
        /// blob, so the old map is never removed without a replacement.
        /// </summary>
        public async override Task AfterSaveAsync(FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecMatch3d3dRequest, FaceTecMatch3d3dResponse> context)
        {
            // We need the response to have succeeded
            if (context.FaceTecSubject == null)
            {
                return;
            }
            if (!context.ServerResponse.Success)
            {
                return;
            }
            // check if there is a previous faceMap
            if (context.PreviousFaceMap?.HasBlob != true)
            {
                return;
            }
            // check if there is a new faceMap
            if (context.NewFaceMap?.HasBlob != true)
            {
                return;
            }

            // A failed delete is logged as a warning and swallowed, because the attempt is already
            // saved and the client response can still be returned.
            try
            {
                await FaceTecService.DeleteFaceMapBlobAndSaveChangesAsync(context.PreviousFaceMap, context.FaceTecSubject);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(
                    ex,
                    "An exception ocurred while trying to delete previous faceMap for FaceTecSubjectId={FaceTecSubjectId}",
                    context.FaceTecSubject.Id
                );
            }
        }

        public override Task<FaceTecServerLiveness3dResponse> SendRequestAsync(FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecMatch3d3dRequest, FaceTecMatch3d3dResponse> context)
        {
            // The audit trail images and face scan come from the client request; only the face map
            // to compare against is taken from the context.
            return FaceTecServerClient.ProcessMatch3d3dAsync(
                new FaceTecServerMatch3d3dRequest
                {
                    AuditTrailImage = context.Request.AuditTrailImage,
                    FaceMap = context.FaceMapToMatch,
                    FaceScan = context.Request.FaceScan,
                    LowQualityAuditTrailImage = context.Request.LowQualityAuditTrailImage
                },
                context.ClientRequestHeaders
            );
        }

        public override FaceTecMatch3d3dResponse GenerateClientResponse(
            FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecMatch3d3dRequest, FaceTecMatch3d3dResponse> context)
        {
            var response = base.GenerateClientResponse(context);
            // A missing match level from the server becomes 0 in the client response.
            response.MatchLevel = context.ServerResponse.MatchLevel.GetValueOrDefault();
            return response;
        }

        public override FaceTecMatch3d3dAttemptStorageData GetAttemptStorageData(FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecMatch3d3dRequest, FaceTecMatch3d3dResponse> context)
        {
            var result = base.GetAttemptStorageData(context);
            // The same match level, again 0 when absent, is kept with the stored attempt data.
            result.MatchLevel = context.ServerResponse.MatchLevel.GetValueOrDefault();
            return result;
        }

        /// <summary>
        /// Tells the base pipeline which session type to check limits for and register the session
        /// and attempt under.
        /// </summary>
        public override FaceTecSessionTypes SessionType => FaceTecSessionTypes.Match3d3d;
    }
}
