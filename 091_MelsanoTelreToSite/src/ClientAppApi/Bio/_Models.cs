/*
 * Client settings for the bio features: a device key identifier with an iframe permission flag,
 * and a subscription's demo settings. The demo settings cover enabled session kinds, available
 * face capture providers and the effective provider choices.
 */
using Melsano.TelreTo.Api;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio;

public class FaceTecConfigModel
{
    public string DeviceKeyIdentifier { get; set; }
    public bool AllowIframeUsage { get; set; }
}

public class SubscriptionBioDemoSettings
{
    public bool VideoIdentificationsEnabled { get; set; }

    public bool IdentificationsEnabled { get; set; }

    public List<FaceCaptureProviders> AvailableFaceCaptureProviders { get; set; }
    /// <summary>
    /// The effective face capture provider is non-nullable, while the effective identity
    /// verification provider is nullable and may be absent.
    /// </summary>
    public FaceCaptureProviders EffectiveFaceCaptureProvider { get; set; }
    public FaceIdentityVerificationProviders? EffectiveFaceIdentityVerificationProvider { get; set; }
    public BioSessionPlatformPreferences EffectivePlatformPreference { get; set; }
    public bool DefaultVerifyFaceIdentityExternally { get; set; }
}
