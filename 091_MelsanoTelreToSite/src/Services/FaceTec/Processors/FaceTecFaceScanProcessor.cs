/*
 * Generic base for processors that handle a liveness face scan. It supplies the replay check,
 * request validation, the call to the FaceTec server, and the construction of both the stored
 * attempt record and the client response. Derived processors fix the concrete request, response
 * and storage types, and may extend validation, as enrollment does. GetAttemptStorageData and
 * GenerateClientResponse both read context.ServerResponse and context.ReplayCheckSuccess. They
 * therefore produce meaningful output only after the server response and the replay result have
 * been placed on the context.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.Extensions.Logging;

namespace Melsano.TelreTo.Site.Services.FaceTec.Processors;

/// <summary>
/// The new() constraints on TServerResponse, TStorage and TResponse let this class create those
/// objects directly with object initializers.
/// </summary>
public abstract class FaceTecFaceScanProcessor<TContext, TServerResponse, TRequest, TStorage, TResponse> : FaceTecRequestProcessor<TContext, TServerResponse, TRequest, TResponse>
    where TContext : FaceTecRequestContext<TServerResponse, TRequest, TResponse>
    where TServerResponse : FaceTecServerLiveness3dResponse, new()
    where TRequest : FaceTecLiveness3dRequest
    where TStorage : FaceTecFaceScanAttemptStorageData, new()
    where TResponse : FaceTecLiveness3dResponse, new()
{
    private readonly FaceTecReplayCheckService _replayCheckService;

    protected FaceTecFaceScanProcessor(ILogger logger, ITimeProvider timeProvider, FaceTecService faceTecService, FaceTecRepository faceTecRepository, FaceTecReplayCheckService replayCheckService,
        BioService bioService, BioSessionsRepository bioSessionsRepository, FaceTecServerClient faceTecServerClient)
        : base(logger, timeProvider, faceTecService, faceTecRepository, bioService, bioSessionsRepository, faceTecServerClient)
    {
        _replayCheckService = replayCheckService;
    }

    public override Task<byte[]?> CheckReplayAsync(TContext context)
    {
        // Replay detection is keyed on the raw FaceScan and searched through this processor's
        // repository. The nullable byte array result is passed back unchanged.
        return _replayCheckService.CheckFaceScanReplayAsync(context.Request.FaceScan, this.FaceTecRepository);
    }

    public override Task ValidateAndPrepareContextAsync(TContext context)
    {
        // Validation is synchronous and throws on failure, so the returned task is already
        // completed.
        FaceTecService.ValidateLivenessRequest(context.Request);

        return Task.CompletedTask;
    }

    public override async Task<TServerResponse> SendRequestAsync(TContext context)
    {
        // The caller's original request headers travel with the request to the FaceTec server.
        return await this.FaceTecServerClient.ProcessLiveness3dAsync<TRequest, TServerResponse>(context.Request, context.ClientRequestHeaders);
    }

    public override TStorage GetAttemptStorageData(TContext context)
    {
        var response = context.ServerResponse;
        var request = context.Request;
        // The stored record combines request-side data (the audit trail images and the FaceScan)
        // with server-side results such as the FaceMap and security checks.
        return new TStorage
        {
            WasProcessed = response.WasProcessed,
            Success = response.Success,
            Error = response.Error,
            ServerInfo = response.ServerInfo,
            AdditionalSessionData = response.AdditionalSessionData,
            AuditTrailImage = request.AuditTrailImage,
            LowQualityAuditTrailImage = request.LowQualityAuditTrailImage,
            FaceScan = request.FaceScan,
            FaceMap = response.FaceMap,
            FaceScanSecurityChecks = response.FaceScanSecurityChecks.ToFaceScanSecurityChecks(context.ReplayCheckSuccess),
        };
    }

    public override TResponse GenerateClientResponse(TContext context)
    {
        var response = context.ServerResponse;
        return new TResponse
        {
            AttemptId = context.FaceTecAttempt?.Id,
            SessionId = context.FaceTecSession?.Id,
            SessionState = context.SessionState,
            SessionEnded = context.SessionEnded,
            Error = response.Error,
            FaceScanSecurityChecks = response.FaceScanSecurityChecks.ToFaceScanSecurityChecks(context.ReplayCheckSuccess),
            ScanResultBlob = response.ScanResultBlob,
            Success = response.Success,
            WasProcessed = response.WasProcessed,
        };
    }
}
