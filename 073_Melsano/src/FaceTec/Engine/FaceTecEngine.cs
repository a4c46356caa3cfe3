/*
 * Forwards each biometric operation to the server by POSTing the request, with the caller's
 * headers, to a fixed route through the injected FaceTecHttpClient and returning the deserialized
 * reply. Liveness, enrollment and 3D-3D match all read the reply as
 * FaceTecLiveness3dServerResponse, while the ID scan reads it as FaceTecIdScanServerResponse. The
 * class keeps no state beyond the client, which fits its singleton registration.
 */
using Melsano.FaceTec.Api.Enroll;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.Match;
using Melsano.FaceTec.Client;
using System.Threading.Tasks;

namespace Melsano.FaceTec.Engine
{
    class FaceTecEngine : IFaceTecEngine
    {
        private readonly FaceTecHttpClient httpClient;

        public FaceTecEngine(FaceTecHttpClient httpClient) =>
            this.httpClient = httpClient;

        public async Task<FaceTecLiveness3dServerResponse> Liveness3dAsync(FaceTecLiveness3dRequest request, FaceTecApiHeaders headers)
        {
            var response = await httpClient.ApiPostAsync<FaceTecLiveness3dServerResponse>(
                route: "liveness-3d",
                headers: headers,
                content: request);

            return response;
        }

        public async Task<FaceTecLiveness3dServerResponse> Enrollment3dAsync(FaceTecEnrollment3dRequest request, FaceTecApiHeaders headers)
        {
            var response = await httpClient.ApiPostAsync<FaceTecLiveness3dServerResponse>(
                route: "enrollment-3d",
                headers: headers,
                content: request);

            return response;
        }

        public async Task<FaceTecLiveness3dServerResponse> Match3d3dAsync(FaceTecMatch3d3dRequest request, FaceTecApiHeaders headers)
        {
            var response = await httpClient.ApiPostAsync<FaceTecLiveness3dServerResponse>(
                route: "match-3d-3d",
                headers: headers,
                content: request);

            return response;
        }

        public async Task<FaceTecIdScanServerResponse> IdScanOnlyAsync(FaceTecIdScanExtendedRequest request, FaceTecApiHeaders headers)
        {
            var response = await httpClient.ApiPostAsync<FaceTecIdScanServerResponse>(
               route: "idscan-only",
               headers: headers,
               content: request);

            return response;
        }

        /// <summary>
        /// Delegates to the HTTP client's serializer, so text produced here uses the same format as
        /// the request bodies the client sends.
        /// </summary>
        public string Serialize(object toSerialize) =>
            httpClient.Serialize(toSerialize);
    }
}
