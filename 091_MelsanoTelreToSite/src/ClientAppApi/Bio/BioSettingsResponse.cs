/*
 * Returns a subscription's bio settings from both GET and PUT api/settings/bio, as built by
 * ModelConverter.ToBioSettingsModel. Every scalar is nullable, so null is a possible value for
 * each setting. Match levels are plain integers here, without the bounds that
 * BioSettingsConfigurationResponse carries.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio
{
    public class BioSettingsResponse
    {
        public FaceCaptureProviders? FaceCaptureProvider { get; set; }
        public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }
        public BioSessionPlatformPreferences? BioSessionPlatformPreference { get; set; }
        public bool? DefaultVerifyFaceIdentityExternally { get; set; }
        public bool? UseLowQualityFaceAuthentication { get; set; }
        public bool? ShowLogoInBioSession { get; set; }
        public int? Enrollment2dValidationFaceTecMinMatchLevel { get; set; }
        public int? AuthenticationFaceTecMatch3d2dMinMatchLevel { get; set; }
        public int? AuthenticationFaceTecMatch2d2dMinMatchLevel { get; set; }
        public bool? AuthenticationVerifyFaceIdentityExternallyOnNoMatch { get; set; }
        public int? DocumentFaceMatch2d2dMinMatchLevel { get; set; }
        public int? DocumentFaceMatch3d2dMinMatchLevel { get; set; }
        public List<string> BioSessionReturnUrlWhitelistedAuthorities { get; set; }
        /// <summary>
        /// A HashSet, so a format that appears twice is held only once.
        /// </summary>
        public HashSet<BioSubjectIdentifierFormats> AllowedBioSubjectIdentifierFormats { get; set; }
    }
}
