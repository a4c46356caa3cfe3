using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Bio.Sessions
{
    /// <summary>
    /// Liveness session request, with optional document capture and provider choice.
    /// </summary>
    public class StartLivenessSessionRequest : StartBioSessionRequest
    {
        /// <summary>
        /// Same 200-character limit as enrollment's SubjectIdentifier.
        /// </summary>
        [MaxLength(200)]
        public string SubjectIdentifier { get; set; }
        /// <summary>
        /// Defaults to false when omitted, so no document is captured unless asked.
        /// </summary>
        public bool CaptureIdentificationDocument { get; set; }
        public FaceCaptureProviders? FaceCaptureProvider { get; set; }
        /// <summary>
        /// Kept next to FaceCaptureProvider so older callers still bind; new code should set
        /// FaceCaptureProvider.
        /// </summary>
        [Obsolete("Use FaceCaptureProvider instead")]
        /// <summary>
        /// The provider to use for liveness checking.
        /// </summary>
        /// <remarks>This setting is ignored when the liveness session is done using a widget.</remarks>
        public FaceLivenessProviders? FaceLivenessProvider { get; set; }
    }
}
