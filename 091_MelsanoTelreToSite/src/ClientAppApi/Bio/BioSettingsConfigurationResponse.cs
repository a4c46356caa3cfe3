/*
 * Describes the bio settings options offered to the client: the chosen providers and flags, the
 * match levels with their bounds, and the Available lists of choices. SettingsController returns
 * it unchanged from BioService on GET api/settings/bio/configuration. Its scalar members are
 * non-nullable, unlike those in BioSettingsResponse, so a flag that is never set serializes as
 * false rather than null.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio
{
    public class BioSettingsConfigurationResponse
    {
        public FaceCaptureProviders FaceCaptureProvider { get; set; }
        public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }
        public BioSessionPlatformPreferences BioSessionPlatformPreference { get; set; }
        public bool DefaultVerifyFaceIdentityExternally { get; set; }
        public bool AuthenticationVerifyFaceIdentityExternallyOnNoMatch { get; set; }
        public bool UseLowQualityFaceAuthentication { get; set; }
        public bool ShowLogoInBioSession { get; set; }
        public int MaxLowQualityAuthenticationMatchLevel { get; set; }
        /// <summary>
        /// Each match level travels as a MatchLevelSetting, so the client receives the current
        /// value together with the range it may choose from.
        /// </summary>
        public MatchLevelSetting Enrollment2dValidationFaceTecMinMatchLevel { get; set; }
        public MatchLevelSetting AuthenticationFaceTecMatch3d2dMinMatchLevel { get; set; }
        public MatchLevelSetting AuthenticationFaceTecMatch2d2dMinMatchLevel { get; set; }
        public MatchLevelSetting DocumentFaceMatch2d2dMinMatchLevel { get; set; }
        public MatchLevelSetting DocumentFaceMatch3d2dMinMatchLevel { get; set; }
        public List<FaceCaptureProviders> AvailableFaceCaptureProviders { get; set; }
        public List<FaceIdentityVerificationProviders> AvailableFaceIdentityVerificationProviders { get; set; }
        public List<BioSessionPlatformPreferences> AvailableBioSessionPlatformPreferences { get; set; }
        public int MaxBioSessionReturnUrlWhitelistedAuthorities { get; set; }
    }

    /// <summary>
    /// Groups one match level Value with the MinValue and MaxValue bounds sent alongside it.
    /// </summary>
    public class MatchLevelSetting
    {
        public int Value { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
    }
}
