using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Settings;

/// <summary>
/// A subscription's biometrics settings. In the default values the Available* lists and maxima
/// tell the choices; in the current values a null means "use the default".
/// </summary>
public class BioSettingsModel
{
    public List<FaceCaptureProviders>? AvailableFaceCaptureProviders { get; set; }
    public List<FaceIdentityVerificationProviders>? AvailableFaceIdentityVerificationProviders { get; set; }
    public List<BioSessionPlatformPreferences>? AvailableBioSessionPlatformPreferences { get; set; }
    public FaceCaptureProviders? FaceCaptureProvider { get; set; }
    public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }
    public BioSessionPlatformPreferences? BioSessionPlatformPreference { get; set; }
    public bool? DefaultVerifyFaceIdentityExternally { get; set; }
    public bool? AuthenticationVerifyFaceIdentityExternallyOnNoMatch { get; set; }
    public bool? UseLowQualityFaceAuthentication { get; set; }
    public int? MaxLowQualityAuthenticationMatchLevel { get; set; }
    public MatchLevelSetting? Enrollment2dValidationFaceTecMinMatchLevel { get; set; }
    public MatchLevelSetting? AuthenticationFaceTecMatch3d2dMinMatchLevel { get; set; }
    public MatchLevelSetting? AuthenticationFaceTecMatch2d2dMinMatchLevel { get; set; }
    public MatchLevelSetting? DocumentFaceMatch2d2dMinMatchLevel { get; set; }
    public MatchLevelSetting? DocumentFaceMatch3d2dMinMatchLevel { get; set; }
    public int? MaxBioSessionReturnUrlWhitelistedAuthorities { get; set; }
    public List<string>? BioSessionReturnUrlWhitelistedAuthorities { get; set; }
    public HashSet<BioSubjectIdentifierFormats>? AllowedBioSubjectIdentifierFormats { get; set; }
    public bool? EnrollmentIdentifyDuplicates { get; set; }
}

/// <summary>
/// The bio settings with whether 1:N identifications are enabled for the subscription.
/// </summary>
public class BioSettingsStateModel : SettingsStateModel<BioSettingsModel>
{
    public bool BioIdentificationsEnabled { get; set; }
}
