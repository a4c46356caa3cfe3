/*
 * Handles the Match3d2d session type by reusing the liveness request, response and storage types.
 * It sends a 3D face scan together with a stored 2D reference image of the subject, so the server
 * performs liveness and matching in one call. SendRequestAsync requires the bio session to be an
 * authentication session and loads its subject. It then fetches the subject's face image and sets
 * Match3d2d along with a minimum match level taken from the subscription or from configuration.
 */
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FaceTec.Processors
{
	public class FaceTecMatch3d2dProcessor :
		FaceTecFaceScanProcessor<
			FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecLiveness3dRequest, FaceTecLiveness3dResponse>,
			FaceTecServerLiveness3dResponse,
			FaceTecLiveness3dRequest,
			FaceTecFaceScanAttemptStorageData,
			FaceTecLiveness3dResponse
		>
	{
		private IOptions<BioConfig> _bioConfig;
		private BioSubjectsRepository _bioSubjectsRepository;
		private BioSessionsRepository _bioSessionsRepository;
		public override Api.FaceTecSessionTypes SessionType => Api.FaceTecSessionTypes.Match3d2d;
		public override async Task<FaceTecServerLiveness3dResponse> SendRequestAsync(FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecLiveness3dRequest, FaceTecLiveness3dResponse> context)
		{
			var livenessRequest = context.Request;

			var authentication = context.GetRequiredBioSession<Entities.BioAuthenticationSession>();
			// Must run before the next line, which reads authentication.Subject to fetch the
			// reference image.
			await _bioSessionsRepository.LoadAuthenticationSubjectAsync(authentication);

			var subjectImage = await _bioSubjectsRepository.GetBioSubjectFaceAndBlobAsync(authentication.Subject);

			var response = await FaceTecServerClient.ProcessLiveness3dAsync<
				FaceTecServerLiveness3dRequest,
				FaceTecServerLiveness3dResponse
			>(new FaceTecServerLiveness3dRequest()
			{
				AuditTrailImage = livenessRequest.AuditTrailImage,
				FaceScan = livenessRequest.FaceScan,
				LowQualityAuditTrailImage = livenessRequest.LowQualityAuditTrailImage,
				Match3d2d = true,
				//Inherit the minimum match level from the subscription if it's configured, and fallback to the configuration
				MinMatchLevel = context.Subscription.AuthenticationFaceTecMatch3d2dMinMatchLevel ?? _bioConfig.Value.AuthenticationFaceTecMatch3d2dMinMatchLevel,
				//Pass the reference image from the subject
				Image = subjectImage.Blob.Content
			},
			context.ClientRequestHeaders);

			return response;
		}
	}
}
