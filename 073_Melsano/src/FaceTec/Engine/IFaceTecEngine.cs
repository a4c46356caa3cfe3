/*
 * Engine contract with one async method per server operation, each taking a request plus forwarded
 * headers, and a serializer. Three operations share the liveness reply type; the ID scan has its
 * own reply type.
 */
using Melsano.FaceTec.Api.Enroll;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.Match;
using Melsano.FaceTec.Client;
using System.Threading.Tasks;

namespace Melsano.FaceTec.Engine
{
    public interface IFaceTecEngine
    {
        string Serialize(object toSerialize);
        Task<FaceTecLiveness3dServerResponse> Liveness3dAsync(FaceTecLiveness3dRequest request, FaceTecApiHeaders headers);
        Task<FaceTecLiveness3dServerResponse> Enrollment3dAsync(FaceTecEnrollment3dRequest request, FaceTecApiHeaders headers);
        Task<FaceTecLiveness3dServerResponse> Match3d3dAsync(FaceTecMatch3d3dRequest request, FaceTecApiHeaders headers);
        Task<FaceTecIdScanServerResponse> IdScanOnlyAsync(FaceTecIdScanExtendedRequest request, FaceTecApiHeaders headers);
    }
}
