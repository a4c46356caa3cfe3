using System;
using FaceTecClient = Melsano.FaceTec.Client;
using Microsoft.EntityFrameworkCore.Storage;
using Melsano.FaceTec.Api;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;

namespace Melsano.TelreTo.Site.Classes.FaceTec;

/// <summary>
/// Context for FaceTec requests.
/// </summary>
public interface IFaceTecRequestContext
{
    /// <summary>
    /// The subscription to which this request is being sent to.
    /// </summary>
    Subscription Subscription { get; }

    /// <summary>
    /// Headers received from the client (should be sent back in the response).
    /// </summary>
    FaceTecClient.FaceTecApiHeaders ClientRequestHeaders { get; }

    /// <summary>
    /// Whether replay check was sucessful.
    /// </summary>
    bool ReplayCheckSuccess { get; set; }

    /// <summary>
    /// The session which called this API (if created from a rest api call from SPA)
    /// </summary>
    BioApiSession? BioApiSession { get; set; }

    /// <summary>
    /// The bio session which called this API.
    /// </summary>
    BioSession? BioSession { get; set; }

    /// <summary>
    /// The subject identifier of the user involved in this request.
    /// </summary>
    string? SubjectIdentifier { get; set; }


    /// <summary>
    /// The public face map of a face being enrolled. The subject is the owner of the face map, which contains data about their face.
    /// </summary>
    FaceTecSubject? FaceTecSubject { get; set; }

    /// <summary>
    /// The faceTec session from which the proposed face map was created from.
    /// </summary>
    FaceTecSession? FaceTecSession { get; set; }

    /// <summary>
    /// The attempt (proposed match) this request is being performed on.
    /// </summary>
    FaceTecAttempt? FaceTecAttempt { get; set; }

    /// <summary>
    /// The session state for the web session.
    /// </summary>
    string? SessionState { get; set; }

    /// <summary>
    /// The database transaction being used by this request.
    /// </summary>
    IDbContextTransaction? DbTransaction { get; set; }

    /// <summary>
    /// Whether this session failed.
    /// </summary>
    bool SessionFailed { get; set; }


    /// <summary>
    /// Whether biometric data should be stored for sessions created with this request
    /// </summary>
    bool StoreBiometricData => Subscription.StoreFaceTecBiometricData;
}

/// <summary>
/// Helpers for processor steps that run only after the bio session was set on the context.
/// </summary>
public static class FaceTecRequestContextExtensions
{
    public static BioSession GetRequiredBioSession(this IFaceTecRequestContext context)
    {
        // Throws instead of returning null, as a missing session here means an earlier step did
        // not run.
        return context.BioSession ?? throw new InvalidOperationException("BioSession is not set (this should not happen)");
    }

    public static T GetRequiredBioSession<T>(this IFaceTecRequestContext context)
        where T : BioSession
    {
        // Cast to the expected session subtype; a session of another type fails here.
        return context.GetRequiredBioSession().Cast<T>();
    }
}

public interface IFaceTecMatch3dRequestContext : IFaceTecRequestContext
{
    /// <summary>
    /// <inheritdoc cref="FaceTec.Api.Match.FaceTecMatch3d2dIdScanRequest.FaceMap" />
    /// </summary>
    byte[]? FaceMapToMatch { get; set; }

    /// <summary>
    /// <inheritdoc cref="FaceTec.Api.Match.FaceTecMatch3d2dIdScanRequest.PreviousSessionId" />
    /// </summary>
    FaceTecFaceMap? PreviousFaceMap { get; set; }

    /// <summary>
    /// The new face map to be saved.
    /// </summary>
    FaceTecFaceMap? NewFaceMap { get; set; }
}

/// <summary>
/// Adds the face map state needed by 3d matching to the general request context.
/// </summary>
public class FaceTecMatch3dRequestContext<TServerResponse, TRequest, TResponse> : FaceTecRequestContext<TServerResponse, TRequest, TResponse>, IFaceTecMatch3dRequestContext
    where TServerResponse : IFaceTecServerResponse
    where TResponse : FaceTecBaseResponse
{
    public FaceTecMatch3dRequestContext(
        Subscription subscription,
        TRequest request,
        FaceTecClient.FaceTecApiHeaders clientRequestHeaders,
        BioApiSession? bioApiSession
    ) : base(subscription, request, clientRequestHeaders, bioApiSession)
    {
    }


    public byte[]? FaceMapToMatch { get; set; }

    public FaceTecFaceMap? PreviousFaceMap { get; set; }

    public FaceTecFaceMap? NewFaceMap { get; set; }
}

/// <summary>
/// Holds the state for one FaceTec request as processors fill it; only Subscription,
/// ClientRequestHeaders and Request are fixed at construction, everything else starts unset or
/// false.
/// </summary>
public class FaceTecRequestContext<TServerResponse, TRequest, TResponse> : IFaceTecRequestContext
    where TServerResponse : IFaceTecServerResponse
    where TResponse : FaceTecBaseResponse
{
    public FaceTecRequestContext(
        Subscription subscription,
        TRequest request,
        FaceTecClient.FaceTecApiHeaders clientRequestHeaders,
        BioApiSession? bioApiSession)
    {
        Subscription = subscription;
        ClientRequestHeaders = clientRequestHeaders;
        Request = request;
        BioApiSession = bioApiSession;
    }

    public Subscription Subscription { get; }

    public FaceTecClient.FaceTecApiHeaders ClientRequestHeaders { get; }

    public TRequest Request { get; }

    /// <summary>
    /// Stays null until the face-verification server has answered.
    /// </summary>
    public TServerResponse? ServerResponse { get; set; }

    public bool ReplayCheckSuccess { get; set; }

    /// <summary>
    /// Read from the subscription on every access, so it follows the subscription entity rather
    /// than a copy.
    /// </summary>
    public bool StoreBiometricData => Subscription.StoreFaceTecBiometricData;

    public BioApiSession? BioApiSession { get; set; }


    public BioSession? BioSession { get; set; }


    public string? SubjectIdentifier { get; set; }


    public FaceTecSubject? FaceTecSubject { get; set; }

    public FaceTecSession? FaceTecSession { get; set; }

    public FaceTecAttempt? FaceTecAttempt { get; set; }


    public string? SessionState { get; set; }

    public IDbContextTransaction? DbTransaction { get; set; }

    public bool SessionFailed { get; set; }
}
