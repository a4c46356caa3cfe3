/*
 * Response sent when a client connection to a bio session is initialized, carrying what the client
 * needs to run it: session identity and type, return URL and trusted origin, provider choices,
 * poll and ping cycles with age limits, video identification settings and instruction pages.
 * SessionTypePath is the only computed member; the rest are plain properties.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.ClientAppApi.Bio.VideoIdentification;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using System;
using Melsano.TelreTo.Site.Classes;
using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Connections
{
    public class BioSessionConnnetionInitializationResponse
    {
        public bool SessionEnded { get; set; }
        public string ReturnUrl { get; set; }
        public Guid SessionId { get; set; }
        public BioSessionConnectionTypes Type { get; set; }
        public BioSessionTypes SessionType { get; set; }
        /// <summary>
        /// Maps SessionType to a lowercase, hyphenated path segment, e.g. VideoIdentification gives
        /// "video-identification" and IdentificationDocumentCapture gives "id-capture"; any other
        /// value yields null, so code building a path from it must handle null.
        /// </summary>
        public string SessionTypePath
        {
            get
            {
                switch (SessionType)
                {
                    case BioSessionTypes.Liveness: return "liveness";
                    case BioSessionTypes.Enrollment: return "enrollment";
                    case BioSessionTypes.Authentication: return "authentication";
                    case BioSessionTypes.Identification: return "identification";
                    case BioSessionTypes.VideoIdentification: return "video-identification";
                    case BioSessionTypes.IdentificationDocumentCapture: return "id-capture";
                    default:
                        return null;
                }
            }
        }
        public string TrustedOrigin { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        public bool? MatchFaceToDocument { get; set; }
        public FaceLivenessProviders? FaceLivenessProvider { get; set; }
        public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
        public BioSessionPlatformPreferences PlatformPreference { get; set; }
        public TimeSpan PollCycle { get; set; }
        public TimeSpan PingCycle { get; set; }
        public TimeSpan MaxPingAge { get; set; }
        public TimeSpan MaxQrCodeAge { get; set; }
        public string SessionState { get; set; }
        public VideoIdentificationSessionSettingsModel VideoIdentificationSettings { get; set; }
        public Guid SubId { get; set; }
        public int Sav { get; set; }
        public bool ShowLogo { get; set; }
        public BioSessionInstructionsSettings Instructions { get; set; }
        /// <summary>
        /// Nullable; null when no log level is set.
        /// </summary>
        public int? LogLevel { get; set; }
        public string FortFaceSdkVersion { get; set; }
    }
}
