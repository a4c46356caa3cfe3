/*
 * Binds the 3D liveness request and response types and the generic face-scan storage record to the
 * face-scan processor, and reports Liveness3d as its session type. It overrides nothing else, so
 * validation, the server call, storage and the client response all come from
 * FaceTecFaceScanProcessor.
 */
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.Extensions.Logging;

namespace Melsano.TelreTo.Site.Services.FaceTec.Processors
{
	public class FaceTecLiveness3dProcessor :
		FaceTecFaceScanProcessor<
			FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecLiveness3dRequest, FaceTecLiveness3dResponse>,
			FaceTecServerLiveness3dResponse,
			FaceTecLiveness3dRequest,
			FaceTecFaceScanAttemptStorageData,
			FaceTecLiveness3dResponse
		>
	{
		public FaceTecLiveness3dProcessor(
			ILogger<FaceTecLiveness3dProcessor> logger,
			Abstractions.ITimeProvider timeProvider,
			FaceTecService faceTecService,
			FaceTecRepository faceTecRepository,
			FaceTecReplayCheckService replayCheckService,
			BioService bioService,
			BioSessionsRepository bioSessionsRepository,
			FaceTecServerClient faceTecServerClient
		) : base(logger, timeProvider, faceTecService, faceTecRepository, replayCheckService, bioService, bioSessionsRepository, faceTecServerClient)
		{
		}
		public override Api.FaceTecSessionTypes SessionType => Api.FaceTecSessionTypes.Liveness3d;
	}
}
