/*
 * Abstract base for the per-type dashboard session models, adding to the summary the agent,
 * trusted origin, platform preference, abort reason, result blob version, and lists of
 * connections, provider sessions and data blobs.
 */
using Melsano.TelreTo.Api;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public abstract class BioSessionModel : BioSessionSummary
    {
        public Guid? AgentId { get; set; }
        public string TrustedOrigin { get; set; }
        public BioSessionPlatformPreferences? PlatformPreference { get; set; }
        public bool ImplicitFromFaceTecSession { get; set; }
        /// <summary>
        /// Names the enum from Melsano.TelreTo.Api, a separate type from the BioSessionAbortReasons
        /// in Melsano.TelreTo.Site.Classes.
        /// </summary>
        public Melsano.TelreTo.Api.BioSessionAbortReasons? AbortReason { get; set; }
        public int ResultBlobVersion { get; set; }
        public List<BioSessionConnectionModel> Connections { get; set; }
        public List<FaceTecSessionModel> FaceTecSessions { get; set; }
        public List<FortFaceSessionModel> FortFaceSessions { get; set; }
        public List<DatavalidSessionModel> DatavalidSessions { get; set; }
        public List<BioSessionDataBlobModel> DataBlobs { get; set; }
    }
}
