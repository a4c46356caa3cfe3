/*
 * Defines the mutable state carried through one FaceTec request. The interface exposes what all
 * request kinds share, and the generic class adds the typed client request and server response.
 * The extensions give checked access to the bio session. Processors fill properties step by step,
 * for example ServerResponse after the server call and FaceTecSession, BioSession and
 * FaceTecAttempt during registration. Which properties are set therefore depends on how far
 * processing has gone.
 */
using Melsano.FaceTec.Api;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FaceTec.Processors
{
    public interface IFaceTecRequestContext
    {
        Subscription Subscription { get; }

        FaceTecApiHeaders ClientRequestHeaders { get; }

        bool ReplayCheckSuccess { get; set; }

        BioSession BioSession { get; set; }

        string SubjectIdentifier { get; set; }

        FaceTecSubject FaceTecSubject { get; set; }

        FaceTecSession FaceTecSession { get; set; }

        FaceTecAttempt FaceTecAttempt { get; set; }

        string SessionState { get; set; }

        IDbContextTransaction DbTransaction { get; set; }

        bool SessionEnded { get; set; }

        /// <summary>
        /// Default interface member: an implementation that does not declare its own property
        /// reports true, as the generic context below does.
        /// </summary>
        bool StoreBiometricData => true;

        byte[] FaceMapToMatch { get; set; }

        FaceTecFaceMap PreviousFaceMap { get; set; }

        FaceTecFaceMap NewFaceMap { get; set; }

        int? MinMatchLevel { get; set; }
    }

    public static class FaceTecRequestContextExtensions
    {
        public static BioSession GetRequiredBioSession(this IFaceTecRequestContext context)
        {
            // Throws InvalidOperationException when the bio session has not been set yet, instead
            // of returning null to the caller.
            return context.BioSession ?? throw new InvalidOperationException("BioSession is not set (this should not happen)");
        }

        public static T GetRequiredBioSession<T>(this IFaceTecRequestContext context)
            where T : BioSession
        {
            var session = context.GetRequiredBioSession();
            // Gives callers a specific BioSession subtype after the null check above.
            return session.Cast<T>();
        }
    }

    public class FaceTecRequestContext<TServerResponse, TRequest, TResponse> : IFaceTecRequestContext
        where TServerResponse : IFaceTecServerResponse
        where TResponse : FaceTecBaseResponse
    {
        private readonly Func<FaceTecRequestContext<TServerResponse, TRequest, TResponse>, Task> _handleAttemptAsync;

        public Subscription Subscription { get; }

        public FaceTecApiHeaders ClientRequestHeaders { get; }

        public TRequest Request { get; }

        /// <summary>
        /// This value is initially null, but will be
        /// set after the request has been sent to the FaceTec server.
        /// </summary>
        public TServerResponse ServerResponse { get; set; }

        public bool ReplayCheckSuccess { get; set; }

        public BioSession BioSession { get; set; }

        public string SubjectIdentifier { get; set; }

        public FaceTecSubject FaceTecSubject { get; set; }

        public FaceTecSession FaceTecSession { get; set; }

        public FaceTecAttempt FaceTecAttempt { get; set; }

        public string SessionState { get; set; }

        public IDbContextTransaction DbTransaction { get; set; }

        public bool SessionEnded { get; set; }

        /// <summary>
        /// Face map bytes to compare against in a match request; the 3D-3D processor sends them to
        /// the server.
        /// </summary>
        public byte[] FaceMapToMatch { get; set; }

        /// <summary>
        /// Previous and new face maps let post-save cleanup delete the older blob once a new one
        /// exists.
        /// </summary>
        public FaceTecFaceMap PreviousFaceMap { get; set; }

        public FaceTecFaceMap NewFaceMap { get; set; }

        /// <summary>
        /// Callback the processor awaits after the attempt data is stored and before the attempt
        /// limit is rechecked and changes are saved.
        /// </summary>
        public Func<FaceTecRequestContext<TServerResponse, TRequest, TResponse>, Task> HandleAttemptAsync => _handleAttemptAsync;

        public int? MinMatchLevel { get; set; }
    }
}
