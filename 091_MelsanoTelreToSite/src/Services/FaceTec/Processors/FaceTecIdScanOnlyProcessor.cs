/*
 * Handles the ID-scan-only session type by binding its request, server response, storage and
 * client response types to the generic ID scan processor. SendRequestAsync rebuilds a server
 * request from the client's scan and images, and GenerateClientResponse extends the base client
 * response with the document security checks.
 */
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FaceTec.Processors
{
	public class FaceTecIdScanOnlyProcessor :
		FaceTecIdScanProcessor<
			FaceTecRequestContext<FaceTecServerIdScanOnlyResponse, FaceTecIdScanOnlyRequest, FaceTecIdScanOnlyResponse>,
			FaceTecServerIdScanOnlyResponse,
			FaceTecIdScanOnlyRequest,
			FaceTecIdScanOnlyAttemptStorageData,
			FaceTecIdScanOnlyResponse
		>
	{
		public FaceTecIdScanOnlyProcessor(
			ILogger<FaceTecIdScanOnlyProcessor> logger,
			Abstractions.ITimeProvider timeProvider,
			FaceTecService faceTecService,
			FaceTecRepository faceTecRepository,
			FaceTecReplayCheckService replayCheckService,
			Site.Services.Bio.BioService bioService,
			Site.Services.Bio.BioSessionsRepository bioSessionsRepository,
			FaceTecServerClient faceTecServerClient
		) : base(logger, timeProvider, faceTecService, faceTecRepository, replayCheckService, bioService, bioSessionsRepository, faceTecServerClient)
		{
		}
		public override Api.FaceTecSessionTypes SessionType => Api.FaceTecSessionTypes.IdScanOnly;
		public override Task<FaceTecServerIdScanOnlyResponse> SendRequestAsync(FaceTecRequestContext<FaceTecServerIdScanOnlyResponse, FaceTecIdScanOnlyRequest, FaceTecIdScanOnlyResponse> context)
		{
			return FaceTecServerClient.ProcessIdScanOnlyAsync(new FaceTecIdScanOnlyRequest()
			{
				IdScan = context.Request.IdScan,
				IdScanBackImage = context.Request.IdScanBackImage,
				IdScanFrontImage = context.Request.IdScanFrontImage,
				SkipUserConfirmation = context.Request.SkipUserConfirmation ||
					(context.BioSession?.ImplicitFromFaceTecSession == false)
			},
			context.ClientRequestHeaders);
		}
		public override FaceTecIdScanOnlyResponse GenerateClientResponse(FaceTecRequestContext<FaceTecServerIdScanOnlyResponse, FaceTecIdScanOnlyRequest, FaceTecIdScanOnlyResponse> context)
		{
			// The base builds the shared fields, and document data is added only for the
			// customized interaction method.
			var response = base.GenerateClientResponse(context);
			// The server's security checks are combined with the replay check result, so the
			// client sees a replay failure alongside the document checks.
			response.IdScanSecurityChecks = context.ServerResponse?.IdScanSecurityChecks.ToIdScanSecurityChecks(context.ReplayCheckSuccess);
			return response;
		}
	}
}
