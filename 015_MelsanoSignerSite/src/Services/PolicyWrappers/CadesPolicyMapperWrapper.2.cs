/*
 * Decorates another CAdES policy mapper: GetPolicy asks the inner mapper for the spec of a
 * certificate, then adjusts that same spec object before returning it. When a trust arbitrator was
 * injected, it replaces every arbitrator already on the spec; when the general configuration sets
 * AllowRevocationStatusUnknown, revocation status failures are downgraded to acceptable warnings.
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
            var policySpec = mapper.GetPolicy(certificate);

            if (trustArbitrator is not null)
            {
                // Clearing first makes the injected arbitrator the only one, instead of one added
                // beside those the mapper put there.
                policySpec.ClearTrustArbitrator();
                policySpec.AddTrustArbitrator(trustArbitrator);
            }

            if (generalConfig.Value.AllowRevocationStatusUnknown)
                policySpec.SetFailureLevel(ValidationItemTypes.RevocationStatus, ValidationFailureLevels.AcceptableWarning);

            return policySpec;
        }
    }
}
