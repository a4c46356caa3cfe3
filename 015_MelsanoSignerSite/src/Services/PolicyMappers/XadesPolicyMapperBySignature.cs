using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Microsoft.Extensions.Options;
using Melsano.Pki;
using Melsano.Pki.Xml;
using Melsano.Signer.Site.Configuration;

namespace Melsano.Signer.Site.Services.PolicyMappers;

/// <summary>
/// Implementation of the IPolicyMapperBySignature interface that handles signature policies for XML signatures.
/// It supports more signature policies than the default implementation.
/// </summary>
public class XadesPolicyMapperBySignature : IXmlPolicyMapperBySignature
{
    private readonly ITrustArbitrator trustArbitrator;
    private readonly IOptions<AppGeneralConfig> config;
    private readonly ILogger logger;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="trustArbitrator">Instance of a TrustArbitrator.</param>
    public XadesPolicyMapperBySignature(ITrustArbitrator trustArbitrator, IOptions<AppGeneralConfig> config, ILogger logger)
    {
        this.trustArbitrator = trustArbitrator;
        this.config = config;
        this.logger = logger;
    }

    /// <summary>
    /// Gets an XmlPolicySpec for validating the informed signature.
    ///
    /// If the signer certificate defines a CA and this CA offers policies for the purpose of
    /// signing, and the signature defines a PolicyIdentifier, and this policy is accepted by the
    /// CA, the CA's policy is returned.
    ///
    /// Otherwise, a default policy is returned, giving the maximum accountability possible based
    /// on the data provided by the signature. The acceptable algorithms for digests and
    /// signatures are defined in the cryptographic policy (see the setters in XmlPolicySpec.
    /// All certificates are validated based on the informed trust arbitrator.
    /// </summary>
    public XmlPolicySpec GetPolicy(XmlSignature signature)
    {
        // Only policy identifiers under this OID prefix go to the PkiBrazil set. A missing
        // identifier or id skips to the basic policy.
        if (signature.PolicyIdentifier?.SigPolicyId?.StartsWith("2.16.76.1") == true)
        {
            try
            {
                var policy = XmlPoliciesForValidation.GetPkiBrazil().GetPolicy(signature);
                policy.AddTrustArbitrator(trustArbitrator, true);

                return policy;
            }
            catch (UnacceptableSignaturePolicyException ex)
            {
                // A policy the PkiBrazil set rejects is logged and falls back to the basic policy.
                // Any other exception propagates.
                logger.LogWarning(ex, "Failed to get Xades PkiBrazil signature policy for validation");
            }
        }

        var basic = XmlPolicySpec.GetXadesBasic(trustArbitrator, false);
        // Config can only downgrade revocation-unknown and disallowed-algorithm findings to
        // warnings.
        if (config.Value.AllowRevocationStatusUnknown)
        {
            basic.SetFailureLevel(ValidationItemTypes.RevocationUnknown, ValidationFailureLevels.Warning);
        }
        if (config.Value.AllowAlgorithmNotAllowed)
        {
            basic.SetFailureLevel(ValidationItemTypes.AlgorithmNotAllowed, ValidationFailureLevels.Warning);
        }
        // Applied after the switches, so these two chain findings are errors in every
        // configuration.
        basic.SetFailureLevel(ValidationItemTypes.UntrustedChain, ValidationFailureLevels.Error);
        basic.SetFailureLevel(ValidationItemTypes.ChainRevocationUnknown, ValidationFailureLevels.Error);

        // The signing-certificate property is accepted but not required.
        basic.Validation.SigningCertificateProperty = ValidationRequirementLevels.Allowed;

        return basic;
    }

}
