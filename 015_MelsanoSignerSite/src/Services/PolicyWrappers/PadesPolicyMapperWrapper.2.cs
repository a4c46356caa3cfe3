/*
 * Builds the PAdES policy for a certificate either from an inner mapper or from one fixed spec,
 * then adjusts it from configuration: an injected trust arbitrator replaces the existing ones,
 * AllowRevocationStatusUnknown downgrades revocation status failures to acceptable warnings, and
 * DisableLTV may turn off LTV generation. Each constructor leaves either the mapper or the fixed
 * spec null, and GetPolicy prefers the fixed spec when it is set.
 */
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;
using System.Linq;

namespace Melsano.Signer.Site.Services.PolicyWrappers
{
    public class PadesPolicyMapperWrapper : IPadesPolicyMapper
    {
        private readonly IPadesPolicyMapper mapper;
        private readonly ITrustArbitrator trustArbitrator;
        private readonly PadesPolicySpec policySpec;
        private readonly IOptions<AppGeneralConfig> generalConfig;


        public PadesPolicyMapperWrapper(IPadesPolicyMapper mapper, IOptions<AppGeneralConfig> generalConfig, ITrustArbitrator trustArbitrator = null)
        {
            this.mapper = mapper;
            this.trustArbitrator = trustArbitrator;
            this.generalConfig = generalConfig;
        }
        public PadesPolicyMapperWrapper(PadesPolicySpec policySpec, IOptions<AppGeneralConfig> generalConfig, ITrustArbitrator trustArbitrator = null)
        {
            this.policySpec = policySpec;
            this.trustArbitrator = trustArbitrator;
            this.generalConfig = generalConfig;
        }

        public PadesPolicySpec GetPolicy(PKCertificate certificate)
        {
            // With the fixed-spec constructor every call alters and returns that same instance;
            // otherwise the mapper is asked again for each certificate.
            var policySpec = this.policySpec ?? mapper.GetPolicy(certificate);

            if (trustArbitrator is not null)
            {
                policySpec.ClearTrustArbitrators();
                policySpec.AddTrustArbitrator(trustArbitrator);
            }

            if (generalConfig.Value.AllowRevocationStatusUnknown)
                policySpec.SetFailureLevel(ValidationItemTypes.RevocationStatus, ValidationFailureLevels.AcceptableWarning);

            if (generalConfig.Value.DisableLTV)
            {
                var ltvPolicy = policySpec.SignerSpecs.AttributeValidation.Dss;
                // LTV generation is switched off in both the signer and the stamper specs only
                // when no DSS validation entry is Mandatory; a null DSS collection counts as
                // having none, so a policy that requires DSS keeps LTV on even with DisableLTV
                // set.
                if (ltvPolicy is null || !ltvPolicy.Any(i => i.Value == ValidationRequirementLevels.Mandatory))
                {
                    policySpec.SignerSpecs.AttributeGeneration.EnableLtv = false;
                    policySpec.StamperSpecs.EnableLtv = false;
                }
            }

            return policySpec;
        }
    }
}
