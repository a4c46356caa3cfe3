/*
 * Groups the on/off switches for electronic signature and each of its authentication methods, the
 * caps on sessions per signature, and a nested set of Pix settings.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration;

public class ElectronicSignatureConfig
{
    public bool Enabled { get; set; }
    public bool EnableSmsAuthentication { get; set; }
    public bool EnableWhatsappAuthentication { get; set; }
    public bool EnableOtpAuthentication { get; set; }
    /// <summary>
    /// Unlike the other switches, signing the terms of use is on by default.
    /// </summary>
    public bool EnableElectronicSignatureOfTermsOfUse { get; set; } = true;
    public bool EnableSelfieAuthentication { get; set; }
    public bool EnableDatavalidAuthentication { get; set; }
    public bool EnablePixAuthentication { get; set; }
    public bool EnableLivenessAuthentication { get; set; }
    public bool EnableIdScanAuthentication { get; set; }
    public bool RequireLivenessOnSelfieAuthentication { get; set; }
    public bool RequireLivenessOnDatavalidAuthentication { get; set; }
    public bool IsAllowedByDefault { get; set; }
    public bool IsGeolocationRequired { get; set; }
    /// <summary>
    /// Starts as a new instance, so the Pix defaults below still apply when configuration leaves
    /// this section out.
    /// </summary>
    public ElectronicSignaturePixAuthenticationConfig PixAuthentication { get; set; } = new();
    public string AdditionalInfoUrl { get; set; }
    public ElectronicSignatureModes Mode { get; set; }
    /// <summary>
    /// The liveness and ID-scan session caps both default to 5 per signature.
    /// </summary>
    public int MaxLivenessSessionsPerSignature { get; set; } = 5;
    public int MaxIdScanSessionsPerSignature { get; set; } = 5;
    public bool IsRequired { get; set; }
    public bool UseSignatureCertificateAsSelfSignedCertificate { get; set; }

    public bool HideEvidencesInPublicValidation { get; set; }
}

public class ElectronicSignaturePixAuthenticationConfig
{
    /// <summary>
    /// 1440 minutes is 24 hours.
    /// </summary>
    public int PixExpirationMinutes { get; set; } = 1440;

    public double MaxChargeAmount { get; set; } = 0.5;
    
    public int MaxOfInvalidPayments { get; set; } = 4;
    
    public int PixDateFilterTresholdInMinutes { get; set; } = 240;
}
