using System.Linq;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;

namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    /// <summary>
    /// Utility methods to convert images received from the FaceTec .
    /// </summary>
    public static class FaceTecImageConverter
    {
        /// <summary>
        /// Gets the selfie from the server API request (<see cref="FaceTecLiveness3dRequest"/>) in Base64 format.
        /// </summary>
        /// <param name="livenessData">An instance of <see cref="FaceTecLiveness3dRequest"/> containing the selfie image as a JPEG.</param>
        /// <returns>The image as a base64 string</returns>
        public static string GetBase64Selfie(FaceTecLiveness3dRequest livenessData)
        {
            // Assumes AuditTrailImage already holds Base64 JPEG data. Only the data URI prefix is
            // added, and a null image yields the bare prefix.
            return $"data:image/jpeg;base64,{livenessData.AuditTrailImage}";
        }
    }
}
