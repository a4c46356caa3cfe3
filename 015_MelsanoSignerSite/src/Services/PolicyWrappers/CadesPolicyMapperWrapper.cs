/*
 * Wraps an inner CAdES policy mapper: it takes the policy the mapper returns for a certificate and
 * changes it before returning it. When a trust arbitrator was injected, it replaces the policy's
 * arbitrators with that one. When the general config allows unknown revocation status, revocation
 * failures drop to warnings.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.PolicyWrappers
{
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
            CadesPolicySpec policy = mapper.GetPolicy(certificate);

            if (trustArbitrator != null) {
                // Clearing must come before adding, or the injected arbitrator would be removed
                // along with the mapper's own.
                policy.ClearTrustArbitrator(true);
                policy.AddTrustArbitrator(trustArbitrator, true);
            }

            // Only the revocation item is downgraded; every other validation item keeps the level
            // the mapper set.
            if (generalConfig.Value.AllowRevocationStatusUnknown)
            {
                policy.SetFailureLevel(ValidationItemTypes.Revocation, ValidationFailureLevels.Warning);
            }

            return policy;
        }

    }
}
