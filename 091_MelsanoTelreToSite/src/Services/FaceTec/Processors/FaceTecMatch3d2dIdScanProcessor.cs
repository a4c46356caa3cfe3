/*
 * Matches an ID document scan against a stored face map. ValidateAndPrepareContextAsync runs the
 * base IdScan check, then copies the subject identifier from the bio session and loads the face
 * map to match. SendRequestAsync settles the minimum match level, taking the context value, then
 * the subscription value, then configuration, and caches it in the context. It then sends the face
 * map, scan and images to the server. The inherited storage record and client response are each
 * extended with match results afterwards.
 */
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FaceTec.Processors
{
	public class FaceTecMatch3d2dIdScanProcessor :
		FaceTecIdScanProcessor<
			FaceTecRequestContext<FaceTecServerMatch3d2dIdScanResponse, FaceTecIdScanOnlyRequest, FaceTecMatch3d2dIdScanResponse>,
			FaceTecServerMatch3d2dIdScanResponse,
			FaceTecIdScanOnlyRequest,
			FaceTecMatch3d2dIdScanAttemptStorageData,
			FaceTecMatch3d2dIdScanResponse
		>
	{
		/// <summary>
		/// Read only as the last fallback for the minimum match level.
		/// </summary>
		private IOptions<BioConfig> _bioConfig;
		public FaceTecMatch3d2dIdScanProcessor(
			ILogger<FaceTecMatch3d2dIdScanProcessor> logger,
			Abstractions.ITimeProvider timeProvider,
			FaceTecService faceTecService,
			FaceTecRepository faceTecRepository,
			FaceTecReplayCheckService replayCheckService,
			BioService bioService,
			BioSessionsRepository bioSessionsRepository,
			IOptions<BioConfig> bioConfig,
			FaceTecServerClient faceTecServerClient
		) : base(logger, timeProvider, faceTecService, faceTecRepository, replayCheckService, bioService, bioSessionsRepository, faceTecServerClient)
		{
			_bioConfig = bioConfig;
		}
		public override Api.FaceTecSessionTypes SessionType => Api.FaceTecSessionTypes.Match3d2dIdScan;
		public override async Task ValidateAndPrepareContextAsync(FaceTecRequestContext<FaceTecServerMatch3d2dIdScanResponse, FaceTecIdScanOnlyRequest, FaceTecMatch3d2dIdScanResponse> context)
		{
			// The base check runs first, so a request without an IdScan throws before any face map
			// lookup.
			await base.ValidateAndPrepareContextAsync(context);
			context.SubjectIdentifier = context.BioSession.SubjectIdentifier;
			// Depends on BioSession being set, since it is used without a null check on this line
			// and the previous one.
			context.FaceMapToMatch = await FaceTecService.GetFaceMapToMatchAsync(context.BioSession);
		}
		public override FaceTecMatch3d2dIdScanAttemptStorageData GetAttemptStorageData(FaceTecRequestContext<FaceTecServerMatch3d2dIdScanResponse, FaceTecIdScanOnlyRequest, FaceTecMatch3d2dIdScanResponse> context)
		{
			var storage = base.GetAttemptStorageData(context);
			// The base fills every shared ID scan field, and only the three match-specific values
			// are added here.
			storage.MatchLevel = context.ServerResponse.MatchLevel;
			storage.FaceMapAgeV2GroupEnumInt = context.ServerResponse.FaceMapAgeV2GroupEnumInt;
			storage.MatchLevelNFCToFaceMap = context.ServerResponse.MatchLevelNFCToFaceMap;
			return storage;
		}
		public override Task<FaceTecServerMatch3d2dIdScanResponse> SendRequestAsync(FaceTecRequestContext<FaceTecServerMatch3d2dIdScanResponse, FaceTecIdScanOnlyRequest, FaceTecMatch3d2dIdScanResponse> context)
		{
			var minMatchLevel = context.MinMatchLevel;
			// Example: context has no level and the subscription sets 4, so 4 is used even if
			// configuration differs. With neither the context nor the subscription set, the
			// configuration value is used. The chosen value is written back to the context, so a
			// later call on the same context skips this lookup.
			if (minMatchLevel == null)
			{
				minMatchLevel = context.Subscription.DocumentFaceMatch3d2dMinMatchLevel ?? _bioConfig.Value.DocumentFaceMatch3d2dMinMatchLevel;
				context.MinMatchLevel = minMatchLevel;
			}

			return FaceTecServerClient.ProcessMatch3d2dIdScanAsync(new FaceTecServerMatch3d2dIdScanRequest()
			{
				FaceMap = context.FaceMapToMatch,
				IdScan = context.Request.IdScan,
				SkipUserConfirmation = context.Request.SkipUserConfirmation ||
					(context.BioSession?.ImplicitFromFaceTecSession == false),
				MinMatchLevel = minMatchLevel.Value,
				IdScanBackImage = context.Request.IdScanBackImage,
				IdScanFrontImage = context.Request.IdScanFrontImage
			},
			context.ClientRequestHeaders);
		}
		public override FaceTecMatch3d2dIdScanResponse GenerateClientResponse(FaceTecRequestContext<FaceTecServerMatch3d2dIdScanResponse, FaceTecIdScanOnlyRequest, FaceTecMatch3d2dIdScanResponse> context)
		{
			var response = base.GenerateClientResponse(context);
			// MatchLevel is added for every interaction method, unlike the document fields the
			// base adds only for the customized one.
			response.MatchLevel = context.ServerResponse.MatchLevel;
			return response;
		}
	}
}
