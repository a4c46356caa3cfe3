/*
 * The enrollment response is exactly the liveness response and adds no members of its own.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api.Enroll;

public class FaceTecEnrollment3dResponse: FaceTecLiveness3dResponse
{
}
