using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.PolicyMappers;

public class CadesPolicyMapperBySignerInfo : ICadesPolicyMapperBySignerInfo
{
	private readonly ITrustArbitrator trustArbitrator;
	private readonly IOptions<AppGeneralConfig> config;
	private readonly ILogger logger;

	public CadesPolicyMapperBySignerInfo(
		ITrustArbitrator trustArbitrator,
		IOptions<AppGeneralConfig> config,
		ILogger logger)
	{
		this.trustArbitrator = trustArbitrator;
		this.config = config;
		this.logger = logger;
	}

	public CadesPolicySpec GetPolicy(CadesSignerInfo signerInfo)
	{
		// A missing policy or OID makes the null-conditional chain yield null, and ?? false sends
		// the signer straight to the basic policy.
		if (signerInfo.SignaturePolicy?.Oid?.StartsWith("2.16.76.1") ?? false)
		{
			try
			{
				var policy = CadesPoliciesForValidation.GetPkiBrazil().GetPolicy(signerInfo);
				policy.AddTrustArbitrator(trustArbitrator, leaf: true);
				return policy;
			}
			catch (UnacceptableSignaturePolicyException e)
			{
				logger.LogWarning(e, "Failed to get Cades PkiBrazil signature policy for validation");
			}
		}

		var basic = CadesPolicySpec.GetCadesBes(trustArbitrator);
		if (config.Value.AllowRevocationStatusUnknown)
		{
			basic.SetFailureLevel( (ValidationItemTypes.RevocationStatusFreshnessChecking),(ValidationFailureLevels.Ignore));
		}
		if (config.Value.AllowAlgorithmNotAllowed)
		{
			basic.SetFailureLevel( (ValidationItemTypes.UnsecureSignatureDigestAlgorithm),(ValidationFailureLevels.Ignore));
		}
				// These fixed authoritative levels apply whatever the configuration flags are,
				// since the flags only touch other validation items.
				basic.SetFailureLevel((ValidationItemTypes.ChainRevocationStatus), (ValidationFailureLevels.Authoritative));
				basic.SetFailureLevel((ValidationItemTypes.ChainTrust), (ValidationFailureLevels.Authoritative));
		basic.AttributeValidation.SigningCertificateAttribute = ValidationRequirementLevels.Required;
		return basic;
	}
}
