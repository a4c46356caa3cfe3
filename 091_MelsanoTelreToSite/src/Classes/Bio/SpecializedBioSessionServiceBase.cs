/*
 * Adapts the non-generic session service to one concrete session type. Each public member casts
 * the incoming BioSession, or context.BioSession for FaceTec calls, to TBioSession and forwards it
 * to a protected typed overload. Derived types must implement finishing, model conversion, the
 * sensitive-data summary and report generation. The FortFace and FaceTec hooks have defaults that
 * throw, do nothing or return null, so a subclass overrides only the flows its session type
 * supports.
 */
using System.IO;
using System.Threading.Tasks;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FaceTec;
using BioSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioSessionModel;
// ReSharper disable ConditionalAccessQualifierIsNonNullableAccordingToAPIContract

namespace Melsano.TelreTo.Site.Classes.Bio
{
	public abstract class SpecializedBioSessionServiceBase<TBioSession, TSessionModel> : ISpecializedBioSessionService
		where TBioSession : BioSession
		where TSessionModel : BioSessionModel
	{
		#region abstract methods (imposed to derived types)
		
		protected abstract Task FinishSessionAsync(TBioSession session, bool saveChanges = true);
		protected abstract Task<TSessionModel> ToModelAsync(TBioSession session);
		protected abstract Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummaryAsync(TBioSession session);
		protected abstract Task GenerateResultReportAsync(TBioSession session, Stream outStream, bool forceRegeneration);

		#endregion

		/// <summary>
		/// Every interface member passes through this cast, so the typed overloads below only ever
		/// receive TBioSession values.
		/// </summary>
		protected TBioSession CastSession(BioSession session)
		{
			return session.Cast<TBioSession>();
		}

		#region interface implementation members
		
		/// <summary>
		/// Overload resolution picks the protected abstract overload here, because TBioSession is a
		/// more specific argument type than BioSession, so this call does not recurse into itself.
		/// </summary>
		public Task FinishSessionAsync(BioSession session, bool saveChanges = true) => 
			FinishSessionAsync(CastSession(session), saveChanges);
		
		public Task<FortFaceSdkLivenessResponse> ProcessFortFaceFaceCaptureAsync(
			BioSession session,
			FortFaceSdkLivenessRequest request)
		{
			return ProcessFortFaceCaptureAsync(CastSession(session), request);
		}

		/// <summary>
		/// The context is forwarded along with the cast session, so overrides can read both the
		/// typed session and the request state.
		/// </summary>
		public Task PrepareFaceTecLiveness3dRequestAsync(FaceTecSessionRequestProcessor context) => 
			PrepareFaceTecLiveness3dRequestAsync(CastSession(context.BioSession), context);

		public Task PrepareFaceTecIdScanRequestAsync(FaceTecSessionRequestProcessor context) => 
			PrepareFaceTecIdScanRequestAsync(CastSession(context.BioSession), context);

		public Task HandleFaceTecLiveness3dResultAsync(
			FaceTecSessionRequestProcessor context) => 
			HandleFaceTecLiveness3dResultAsync(CastSession(context.BioSession), context);

		public FaceTecIdScanEnrichment? GetFaceTecIdScanEnrichment(BioSession session) => 
			GetFaceTecIdScanEnrichment(CastSession(session));

		public Task<FaceTecV10SdkActions> GetNextLiveness3dSdkActionAsync(
			BioSession session) => 
			GetNextLiveness3dSdkActionAsync(CastSession(session));

		public Task<FaceTecV10SdkActions> GetNextIdScanSdkActionAsync(
			BioSession session) => 
			GetNextIdScanSdkActionAsync(CastSession(session));

		/// <summary>
		/// The await is needed to turn Task&lt;TSessionModel&gt; into Task&lt;BioSessionModel&gt;,
		/// because Task&lt;T&gt; is not covariant and cannot be returned directly.
		/// </summary>
		public async Task<BioSessionModel> ToModelAsync(BioSession session) => 
			await ToModelAsync(CastSession(session));

		public async Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummaryAsync(
			BioSession session) => 
			await GetSessionSensitiveDataSummaryAsync(CastSession(session));

		/// <summary>
		/// The default of false applies only here, since the abstract overload has no default and
		/// derived implementations always receive an explicit value.
		/// </summary>
		public async Task GenerateResultReportAsync(
			BioSession session, 
			Stream outStream,
			bool forceRegeneration = false)
		{
			await GenerateResultReportAsync(CastSession(session), outStream, forceRegeneration);
		}

		#endregion

		#region default implementation members
		
		/// <summary>
		/// Session types without a FortFace capture flow keep this default, so such a request fails
		/// with NotSupportedException.
		/// </summary>
		protected virtual Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(
			TBioSession session,
			FortFaceSdkLivenessRequest request)
		{
			throw new NotSupportedException();
		}
			
		protected virtual Task PrepareFaceTecLiveness3dRequestAsync(TBioSession session
			, FaceTecSessionRequestProcessor context) => 
				throw new NotSupportedException();

		protected virtual Task PrepareFaceTecIdScanRequestAsync(
			TBioSession session,
			FaceTecSessionRequestProcessor context) => 
				throw new NotSupportedException();

		/// <summary>
		/// Completing without work lets session types that need no post-processing accept liveness
		/// results silently.
		/// </summary>
		protected virtual Task HandleFaceTecLiveness3dResultAsync(
			TBioSession session, 
			FaceTecSessionRequestProcessor context) => 
				Task.CompletedTask;

		/// <summary>
		/// Null signals that this session type adds nothing to an ID scan.
		/// </summary>
		protected virtual FaceTecIdScanEnrichment? GetFaceTecIdScanEnrichment(TBioSession session) => null;

		/// <summary>
		/// Derived types that drive a FaceTec liveness flow must override this, otherwise asking
		/// for the next action throws.
		/// </summary>
		protected virtual Task<FaceTecV10SdkActions> GetNextLiveness3dSdkActionAsync(TBioSession session)
		{
			throw new InvalidOperationException("No FaceTec liveness action is pending for this session type");
		}

		protected virtual Task<FaceTecV10SdkActions> GetNextIdScanSdkActionAsync(TBioSession session)
		{
			throw new InvalidOperationException("No FaceTec ID scan action is pending for this session type");
		}
		
		#endregion
	}
}
