/*
 * Route strings for FaceTec server calls. Each is a const, so callers in other assemblies keep the
 * old text until they are rebuilt. The match routes come in plain and low-quality pairs.
 */
namespace Melsano.TelreTo.Site.Classes.FaceTec
{
    public static class FaceTecEndpoints
    {
        public const string ProcessRequest = "process-request";
        public const string ExportFaceMapPublicKey = "export-facemap-public-key";
        public const string Match2d2d = "match-2d-2d";
        public const string Match2d2dLowQuality = "match-2d-2d-low-quality";
        public const string Match3d2dFacePortrait = "match-3d-2d-face-portrait";
        public const string Match3d2dFacePortraitLowQuality = "match-3d-2d-face-portrait-low-quality";
        public const string Liveness2d = "liveness-2d";
    }
}
