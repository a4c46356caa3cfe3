/*
 * Dashboard view of one FortFace call: the provider's session id, action and context, start and
 * completion dates, success and forbidden flags, optional occlusion and identity rank results, the
 * JSON storage blob version and a prepared image id.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes.FortFace;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class FortFaceSessionModel
    {
        public Guid Id { get; set; }
        public string ProviderSessionId { get; set; }
        public FortFaceActions Action { get; set; }
        public FortFaceContexts Context { get; set; }
        public DateTimeOffset DateStarted { get; set; }
        public DateTimeOffset? DateCompleted { get; set; }
        public bool Forbidden { get; set; }
        public bool? FaceOcclusionDetected { get; set; }
        public int? IdentityRank { get; set; }
        public bool Success { get; set; }
        public int JsonStorageBlobVersion { get; set; }
        public Guid? PreparedFaceIdentityVerificationImageId { get; set; }
    }
}
