/*
 * Relative route segments for the remote API. FaceTecHttpClient resolves each one against the
 * configured endpoint and the optional path prefix, so none has a leading slash, which would
 * replace the endpoint's own path during URI resolution.
 */
namespace Melsano.FaceTec.Client
{
    /// <summary>
    /// Uri for face tec API
    /// </summary>
    public static class FaceTecEndpoints
    {
        public const string Config = "config";
        public const string SessionToken = "session-token";
        public const string Liveness3d = "liveness-3d";
        public const string Enrollment3d = "enrollment-3d";
        public const string IdScanOnly = "idscan-only";
        public const string Match2d2d = "match-2d-2d";
        public const string Match2d2dLowQuality = "match-2d-2d-low-quality";
        public const string Match3d2dIdScan = "match-3d-2d-idscan";
        public const string Match3d2dFacePortrait = "match-3d-2d-face-portrait";
        public const string Match3d2dFacePortraitLowQuality = "match-3d-2d-face-portrait-low-quality";
        public const string Match3d3d = "match-3d-3d";
        public const string Liveness2d = "liveness-2d";

        /// <summary>
        /// Routes kept apart from the standard set above.
        /// </summary>
        public static class Custom
        {
            public const string Sessions = "sessions";
        }
    }
}
