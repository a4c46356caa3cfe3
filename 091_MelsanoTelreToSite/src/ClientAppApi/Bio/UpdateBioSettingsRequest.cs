/*
 * Carries a PUT api/settings/bio update. Every member is nullable, and a RangeAttribute accepts
 * null, so an omitted match level passes validation while a present one must fall inside its
 * range. For example, 7 fails Enrollment2dValidationFaceTecMinMatchLevel but passes
 * AuthenticationFaceTecMatch3d2dMinMatchLevel.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio
{
    public class UpdateBioSettingsRequest
    {
        public FaceCaptureProviders? FaceCaptureProvider { get; set; }
        public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }
        public BioSessionPlatformPreferences? BioSessionPlatformPreference { get; set; }
        public bool? DefaultVerifyFaceIdentityExternally { get; set; }
        public bool? AuthenticationVerifyFaceIdentityExternallyOnNoMatch { get; set; }
        public bool? UseLowQualityFaceAuthentication { get; set; }
        public bool? ShowLogoInBioSession { get; set; }

        [Range(1, 6)]
        public int? Enrollment2dValidationFaceTecMinMatchLevel { get; set; }

        /// <summary>
        /// This level allows up to 9, above the limit of 6 on the enrollment and 2d2d levels.
        /// </summary>
        [Range(1, 9)]
        public int? AuthenticationFaceTecMatch3d2dMinMatchLevel { get; set; }

        [Range(1, 6)]
        public int? AuthenticationFaceTecMatch2d2dMinMatchLevel { get; set; }

        [Range(1, 6)]
        public int? DocumentFaceMatch2d2dMinMatchLevel { get; set; }

        /// <summary>
        /// Allows up to 7, one more than DocumentFaceMatch2d2dMinMatchLevel.
        /// </summary>
        [Range(1, 7)]
        public int? DocumentFaceMatch3d2dMinMatchLevel { get; set; }
        public List<string> BioSessionReturnUrlWhitelistedAuthorities { get; set; }
        public HashSet<BioSubjectIdentifierFormats> AllowedBioSubjectIdentifierFormats { get; set; }
    }
}
