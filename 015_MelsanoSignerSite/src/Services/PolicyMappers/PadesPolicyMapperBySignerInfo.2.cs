using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.PolicyMappers;

public class PadesPolicyMapperBySignerInfo : IPadesPolicyMapperBySignerInfo
{
	private readonly ITrustArbitrator trustArbitrator;
	private readonly IOptions<AppGeneralConfig> config;
	private readonly ILogger logger;

	public PadesPolicyMapperBySignerInfo(
		ITrustArbitrator trustArbitrator,
		IOptions<AppGeneralConfig> config,
		ILogger logger)
	{
		this.trustArbitrator = trustArbitrator;
		this.config = config;
		this.logger = logger;
	}

	public PadesPolicySpec GetPolicy(PadesSignerInfo signerInfo)
	{
		// If Signer, its policy or its OID is null, the chain yields null and ?? false selects the
		// basic policy.
		if (signerInfo.Signer?.SignaturePolicy?.Oid?.StartsWith("2.16.76.1") ?? false)
		{
			try
			{
				var policy = PadesPoliciesForValidation.GetPkiBrazil().GetPolicy(signerInfo);
				policy.AddTrustArbitrator(trustArbitrator, leaf: true);
				// UnrecognizedHandling is set to None on both paths, so the PkiBrazil policy ends
				// up with the same setting that the basic policy gets at the end.
				policy.SetFailureLevel((ValidationItemTypes.UnrecognizedHandling), (ValidationFailureLevels.None));
				return policy;
			}
			catch (UnacceptableSignaturePolicyException e)
			{
				logger.LogWarning(e, "Failed to get Pades PkiBrazil signature policy for validation");
			}
		}

		var basic = PadesPolicySpec.GetBasic(trustArbitrator);
		if (config.Value.AllowRevocationStatusUnknown)
		{
			basic.SetFailureLevel( (ValidationItemTypes.RevocationStatusFreshnessChecking),(ValidationFailureLevels.Ignore));
		}
		if (config.Value.AllowAlgorithmNotAllowed)
		{
			basic.SetFailureLevel( (ValidationItemTypes.UnsecureSignatureDigestAlgorithm),(ValidationFailureLevels.Ignore));
		}
		// The fixed settings below come after the optional Ignore levels and touch different
		// items, so the configuration flags never alter them.
		basic.SetFailureLevel((ValidationItemTypes.CertificateRevocationStatus), (ValidationFailureLevels.Authoritative));
		basic.SetFailureLevel((ValidationItemTypes.CertificateTrust), (ValidationFailureLevels.Authoritative));
		// The CMS signing time may be absent, while the signing-certificate attribute set a few
		// lines later must be present.
		basic.SignerSpecs.AttributeValidation.CmsSigningTime = ValidationRequirementLevels.Optional;
		basic.SetFailureLevel((ValidationItemTypes.SignerCertificateValid), (ValidationFailureLevels.Authoritative));
		basic.SetFailureLevel((ValidationItemTypes.CrlValid), (ValidationFailureLevels.Authoritative));
		basic.SignerSpecs.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.Required;
		basic.SetFailureLevel((ValidationItemTypes.ChainRevocationStatus), (ValidationFailureLevels.Authoritative));
		basic.SetFailureLevel((ValidationItemTypes.ChainTrust), (ValidationFailureLevels.Authoritative));
		basic.SetFailureLevel((ValidationItemTypes.UnrecognizedHandling), (ValidationFailureLevels.None));

		return basic;
	}
}
