using System;

namespace Melsano.TelreTo.Site.Classes.FaceTec.Api
{
    /// <summary>
    /// Reply to the client carrying the server blob for the SDK to parse.
    /// </summary>
    public class FaceTecV10SessionResponse
    {
        public byte[] ResponseBlob { get; set; }

        /// <summary>
        /// Optional -- indicate the client can still control behavior after prepare session
        /// If set to true, it means that the client code should consider the session step completed (i.e. after Liveness, or after ID Scan), and the resources freed
        /// (i.e. for FaceTec, messenger.cleanup())
        /// </summary>
        public bool SessionEnded { get; set; }

        // The following are meant to understand if a full Liveness flow or an IDScan flow itself has been completed,
        // since the previously existing SessionEnded did not distinguish between completed 3D Liveness and, for example,
        // ID Scan not matching to OCR Template.
        public bool LivenessComplete { get; set; }
        /// <summary>
        /// Set separately from LivenessComplete, so a finished ID scan can be told apart from a
        /// finished liveness check.
        /// </summary>
        public bool IdScanComplete { get; set; }

        /// <summary>
        /// Optional -- instructs the client to abort current launch info. Must be the TO launch info for SDK Action NavigateToLaunchInfo.
        /// </summary>
        public bool AbortCurrentLaunch { get; set; }
    }
}
