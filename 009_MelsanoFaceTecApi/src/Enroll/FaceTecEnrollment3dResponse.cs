/*
 * Enrollment response that adds nothing to the 3D liveness response fields.
 */
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.FaceTec.Api.Enroll
{
    public class FaceTecEnrollment3dResponse : FaceTecLiveness3dResponse
    {
    }
}
