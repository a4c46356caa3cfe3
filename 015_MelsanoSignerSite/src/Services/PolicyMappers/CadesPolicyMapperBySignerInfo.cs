using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.Extensions.Options;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Signer.Site.Configuration;

namespace Melsano.Signer.Site.Services.PolicyMappers;

/// <summary>
/// Implementation of the IPolicyMapperBySignerInfo interface that handles signature policies for CADES signatures.
/// It supports more signature policies than the default implementation.
/// </summary>
public class CadesPolicyMapperBySignerInfo : ICadesPolicyMapperBySignerInfo
{
    private readonly ITrustArbitrator trustArbitrator;
    private readonly IOptions<AppGeneralConfig> config;
    private readonly ILogger logger;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="trustArbitrator">Instance of a TrustArbitrator.</param>
    public CadesPolicyMapperBySignerInfo(ITrustArbitrator trustArbitrator, IOptions<AppGeneralConfig> config, ILogger logger)
    {
        this.trustArbitrator = trustArbitrator;
        this.config = config;
        this.logger = logger;
    }

    /// <summary>
    /// Gets a CadesPolicySpec for validating a signature containing the informed signer info.
    ///
    /// If the signer certificate defines a signing authority and this authority offers policies
    /// for the purpose of signing, and the SignerInfo defines a SignaturePolicyIdentifier, and
    /// this signaturre policy is accepted by the authority, the authority's policy is returned.
    ///
    /// Otherwise, a default policy is returned, giving the maximum accountability possible based
    /// on the data provided by the SignerInfo. The acceptable algorithms for digests and
    /// signatures are defined in the cryptographic policy (see the setters in
    /// CadesPolicySpec). All certificates are validated based on the informed trust arbitrator.
    /// </summary>
    public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo)
    {
        // Only signatures whose policy OID falls under this prefix are tried against the PkiBrazil
        // policy set. A missing policy or OID compares as not true and goes straight to the basic
        // policy.
        if (signerInfo.SignaturePolicy?.Oid?.StartsWith("2.16.76.1") == true)
        {
            try
            {
                var brazilianPolicy = CadesPoliciesForValidation.GetPkiBrazil().GetPolicy(signerInfo);
                brazilianPolicy.AddTrustArbitrator(trustArbitrator, true);

                return brazilianPolicy;
            }
            catch (UnacceptableSignaturePolicyException ex)
            {
                // A policy the PkiBrazil set rejects is logged and then validated under the basic
                // policy instead of failing. Any other exception propagates.
                logger.LogWarning(ex, "Failed to get Cades PkiBrazil signature policy for validation");
            }
        }

        // The two config switches can only lower revocation-unknown and disallowed-algorithm
        // findings to warnings.
        var policy = CadesPolicySpec.GetCadesBes(trustArbitrator);
        if (config.Value.AllowRevocationStatusUnknown)
        {
            policy.SetFailureLevel(ValidationItemTypes.RevocationUnknown, ValidationFailureLevels.Warning);
        }
        if (config.Value.AllowAlgorithmNotAllowed)
        {
            policy.SetFailureLevel(ValidationItemTypes.AlgorithmNotAllowed, ValidationFailureLevels.Warning);
        }
        // Set after the config switches, so an untrusted chain or an unknown chain revocation
        // stays an error in every configuration.
        policy.SetFailureLevel(ValidationItemTypes.UntrustedChain, ValidationFailureLevels.Error);
        policy.SetFailureLevel(ValidationItemTypes.ChainRevocationUnknown, ValidationFailureLevels.Error);

        // The signing-certificate attribute is accepted but not required.
        policy.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.Allowed;

        return policy;
    }
}
