/*
 * Common start fields that the identification, liveness, document capture and video identification
 * session requests inherit.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Bio.Sessions
{
    /// <summary>
    /// TrustedOrigin is capped at 200 characters and ReturnUrl at 1024; the three preferences below
    /// are nullable, so each may be left unset.
    /// </summary>
    [AtLeastOneProperty(nameof(TrustedOrigin), nameof(ReturnUrl))]
    public class StartBioSessionRequest
    {
        [MaxLength(200)]
        public string TrustedOrigin { get; set; }
        [MaxLength(1024)]
        public string ReturnUrl { get; set; }
        public BioSessionPlatformPreferences? PlatformPreference { get; set; }
        public BioSessionGeolocationCaptureTypes? GeolocationCaptureType { get; set; }
        public BioSessionGeolocationCapturePolicies? GeolocationCapturePolicy { get; set; }
    }
}
