/*
 * Turns a liveness audit-trail image into a JPEG data URI string.
 */
using Melsano.FaceTec.Api.Liveness;

namespace Melsano.FaceTec.Engine.Services;

public static class FaceTecImageConverter
{
    public static string GetBase64Selfie(Liveness3dParameters livenessData)
    {
        // The value is prefixed as-is, not re-encoded, so it must already be base64.
        return "data:image/jpeg;base64," + livenessData.AuditTrailImage;
    }

}
