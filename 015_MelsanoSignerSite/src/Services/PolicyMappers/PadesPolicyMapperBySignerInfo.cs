using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.Extensions.Options;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Signer.Site.Configuration;

namespace Melsano.Signer.Site.Services.PolicyMappers;

/// <summary>
/// Implementation of the IPolicyMapperBySignerInfo interface that handles signature policies for PAdES signatures.
/// It supports more signature policies than the default implementation.
/// </summary>
public class PadesPolicyMapperBySignerInfo : IPadesPolicyMapperBySignerInfo
{
    private readonly ITrustArbitrator trustArbitrator;
    private readonly IOptions<AppGeneralConfig> config;
    private readonly ILogger logger;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="trustArbitrator">Instance of a TrustArbitrator.</param>
    public PadesPolicyMapperBySignerInfo(ITrustArbitrator trustArbitrator, IOptions<AppGeneralConfig> config, ILogger logger)
    {
        this.trustArbitrator = trustArbitrator;
        this.config = config;
        this.logger = logger;
    }

    /// <summary>
    /// Gets a PadesPolicySpec for validating a signature containing the informed signer info.
    ///
    /// If the signer certificate defines a signing authority and this authority offers policies
    /// for the purpose of signing, and the SignerInfo defines a SignaturePolicyIdentifier, and
    /// this signaturre policy is accepted by the authority, the authority's policy is returned.
    ///
    /// Otherwise, a default policy is returned, giving the maximum accountability possible based
    /// on the data provided by the SignerInfo. The acceptable algorithms for digests and
    /// signatures are defined in the cryptographic policy (see the setters in
    /// PadesPolicySpec). All certificates are validated based on the informed trust arbitrator.
    /// </summary>
    public PadesPolicySpec GetPolicy(PadesSignerInfo signerInfo)
    {
        // Signer may be null. The whole chain then yields null, which is not true, so the basic
        // policy is used.
        if (signerInfo.Signer?.SignaturePolicy?.Oid?.StartsWith("2.16.76.1") == true)
        {
            try
            {
                var policy = PadesPoliciesForValidation.GetPkiBrazil().GetPolicy(signerInfo);
                policy.AddTrustArbitrator(trustArbitrator, true);
                // Unlike the CAdES and XAdES mappers, the national policy here also ignores an
                // untrusted CRL chain, matching the basic branch below.
                policy.SetFailureLevel(ValidationItemTypes.UntrustedCrlChain, ValidationFailureLevels.Ignore);

                return policy;
            }
            catch (UnacceptableSignaturePolicyException ex)
            {
                // A policy rejected by the PkiBrazil set is logged, then validated under the basic
                // policy.
                logger.LogWarning(ex, "Failed to get Pades PkiBrazil signature policy for validation");
            }
        }

        var basic = PadesPolicySpec.GetBasic(trustArbitrator);
        if (config.Value.AllowRevocationStatusUnknown)
        {
            basic.SetFailureLevel(ValidationItemTypes.RevocationUnknown, ValidationFailureLevels.Warning);
        }
        if (config.Value.AllowAlgorithmNotAllowed)
        {
            basic.SetFailureLevel(ValidationItemTypes.AlgorithmNotAllowed, ValidationFailureLevels.Warning);
        }
        // Certificate validity errors are set unconditionally, and no config switch relaxes them.
        basic.SetFailureLevel(ValidationItemTypes.CertificateNotYetValid, ValidationFailureLevels.Error);
        basic.SetFailureLevel(ValidationItemTypes.CertificateExpired, ValidationFailureLevels.Error);

        // The CMS signing time must be present, and a signing time outside the allowed window is
        // an error rather than a warning.
        basic.SignerSpecs.AttributeValidation.CmsSigningTime = ValidationRequirementLevels.Required;
        basic.SetFailureLevel(ValidationItemTypes.SigningTimeAfter, ValidationFailureLevels.Error);
        basic.SetFailureLevel(ValidationItemTypes.SigningTimeBefore, ValidationFailureLevels.Error);
        basic.SignerSpecs.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.Allowed;
        // Set after the config switches, so chain trust and chain revocation stay errors
        // regardless of configuration.
        basic.SetFailureLevel(ValidationItemTypes.UntrustedChain, ValidationFailureLevels.Error);
        basic.SetFailureLevel(ValidationItemTypes.ChainRevocationUnknown, ValidationFailureLevels.Error);
        basic.SetFailureLevel(ValidationItemTypes.UntrustedCrlChain, ValidationFailureLevels.Ignore);

        return basic;
    }
}
