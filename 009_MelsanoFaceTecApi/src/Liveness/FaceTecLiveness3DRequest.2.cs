/*
 * Request combining the inherited user agent with nested 3D liveness parameters.
 */
namespace Melsano.FaceTec.Api.Liveness
{
    public class FaceTecLiveness3DRequest : FaceTecBaseRequest
    {
        public FaceTecLiveness3DParameters Liveness3DParameters { get; set; }
    }
}
