/*
 * Prefixes the request's audit-trail image with a JPEG base64 data-URI header, without checking or
 * re-encoding it.
 */
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.FaceTec.Client
{
    public static class FaceTecImageConverter
    {
        public static string GetBase64Selfie(FaceTecLiveness3dRequest livenessData)
        {
            return $"data:image/jpeg;base64,{livenessData.AuditTrailImage}";
        }
    }
}
