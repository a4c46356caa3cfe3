/*
 * Route segments for FortFace server calls, as consts compiled into every caller that uses them.
 */
namespace Melsano.TelreTo.Site.Classes.FortFace
{
    public static class FortFaceRoutes
    {
        public const string Handshake = "handshake";
        public const string Liveness = "liveness";
        public const string Enroll = "enroll";
        public const string Document = "document";
        public const string Capture = "capture";
    }
}
