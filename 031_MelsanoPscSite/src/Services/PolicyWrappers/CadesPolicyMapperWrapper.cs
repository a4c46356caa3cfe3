/*
 * Decorates another ICadesPolicyMapper by adjusting the policy it returns for a certificate. When
 * a trust arbitrator is injected, it replaces the policy's arbitrators with that one. When
 * AllowRevocationStatusUnknown is set, an unknown revocation status is lowered to a warning.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Psc.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Services.PolicyWrappers;

public class CadesPolicyMapperWrapper : ICadesPolicyMapper
{
	private readonly ICadesPolicyMapper mapper;
	private readonly IOptions<AppGeneralConfig> generalConfig;
	private readonly ITrustArbitrator trustArbitrator;

	public CadesPolicyMapperWrapper(ICadesPolicyMapper mapper, IOptions<AppGeneralConfig> generalConfig, ITrustArbitrator trustArbitrator)
	{
		this.mapper = mapper;
		this.generalConfig = generalConfig;
		this.trustArbitrator = trustArbitrator;
	}
	
	public CadesPolicySpec GetPolicy(PKCertificate certificate)
	{
		var policy = mapper.GetPolicy(certificate);
		// The clear runs only when an arbitrator is present; otherwise the inner mapper's
		// arbitrators are kept.
		if (trustArbitrator is not null)
		{
			policy.ClearTrustArbitrator(true);
			policy.AddTrustArbitrator(trustArbitrator, true);
		}

		if (generalConfig.Value.AllowRevocationStatusUnknown)
		{
			policy.SetFailureLevel(ValidationItemTypes.CertificateRevocationStatusUnknown, ValidationFailureLevels.Warning);
		}

		return policy;
	}
}
