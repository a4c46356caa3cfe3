using Melsano.Pki;
using Melsano.Pki.Xml;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.PolicyMappers;

public class XadesPolicyMapperBySignature : IXmlPolicyMapperBySignature
{
	private readonly ITrustArbitrator trustArbitrator;
	private readonly IOptions<AppGeneralConfig> config;
	private readonly ILogger logger;

	public XadesPolicyMapperBySignature(ITrustArbitrator trustArbitrator, IOptions<AppGeneralConfig> config,
		ILogger logger)
	{
		this.trustArbitrator = trustArbitrator;
		this.config = config;
		this.logger = logger;
	}

	public XmlPolicySpec GetPolicy(XmlSignature signature)
	{
		// A null policy identifier or SigPolicyId yields null, which ?? false treats as having no
		// declared policy.
		if (signature.PolicyIdentifier?.SigPolicyId?.StartsWith("2.16.76.1") ?? false)
		{
			try
			{
				var policy = XmlPoliciesForValidation.GetPkiBrazil().GetPolicy(signature);
				policy.AddTrustArbitrator(trustArbitrator, leaf: true);
				return policy;
			}
			catch (UnacceptableSignaturePolicyException e)
			{
				logger.LogWarning(e, "Failed to get Xades PkiBrazil signature policy for validation");
			}
		}

		var basic = XmlPolicySpec.GetXadesBasic(trustArbitrator, false);
		// Each flag set to true turns its validation item down to Ignore; with both flags false
		// the basic policy keeps its defaults for these items.
		if (config.Value.AllowRevocationStatusUnknown)
		{
			basic.SetFailureLevel( (ValidationItemTypes.RevocationStatusFreshnessChecking),(ValidationFailureLevels.Ignore));
		}
		if (config.Value.AllowAlgorithmNotAllowed)
		{
			basic.SetFailureLevel( (ValidationItemTypes.UnsecureSignatureDigestAlgorithm),(ValidationFailureLevels.Ignore));
		}
				basic.SetFailureLevel((ValidationItemTypes.ChainRevocationStatus), (ValidationFailureLevels.Authoritative));
				basic.SetFailureLevel((ValidationItemTypes.ChainTrust), (ValidationFailureLevels.Authoritative));
		// The basic policy requires the signing-certificate property to be present.
		basic.Validation.SigningCertificateProperty = ValidationRequirementLevels.Required;

		return basic;
	}
}
