/*
 * Groups the route names for the session-token, liveness, enrollment, ID-scan and two match
 * operations as constants, so every caller uses one spelling.
 */
namespace Melsano.FaceTec.Api
{
    public static class FaceTecApiEndpoints
    {
        // These are suffixes
        public const string SessionToken = "session-token";
        public const string Liveness3d = "liveness-3d";
        public const string Enrollment3d = "enrollment-3d";
        public const string IdScanOnly = "idscan-only";
        public const string Match2d2d = "match-2d-2d";
        public const string Match3d2dFacePortrait = "match-3d-2d-face-portrait";
    }
}
