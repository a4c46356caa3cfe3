/*
 * Builds the PAdES policy for a certificate, either from a fixed spec or from an inner mapper. It
 * then applies the same app-wide changes in the same order: trust arbitrator replacement, then
 * revocation-unknown tolerance. Last, it optionally switches off LTV. When a fixed spec is given,
 * that same object is changed and returned on every call.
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

        /// <summary>
        /// In this mode policySpec stays null, so every call asks the mapper for a policy.
        /// </summary>
        public PadesPolicyMapperWrapper(IPadesPolicyMapper mapper, IOptions<AppGeneralConfig> generalConfig, ITrustArbitrator trustArbitrator = null)
        {
            this.mapper = mapper;
            this.trustArbitrator = trustArbitrator;
            this.generalConfig = generalConfig;
        }

        /// <summary>
        /// In this mode mapper stays null, so GetPolicy must never reach the mapper call; the
        /// non-null spec guarantees that.
        /// </summary>
        public PadesPolicyMapperWrapper(PadesPolicySpec policySpec, IOptions<AppGeneralConfig> generalConfig, ITrustArbitrator trustArbitrator = null)
        {
            this.policySpec = policySpec;
            this.trustArbitrator = trustArbitrator;
            this.generalConfig = generalConfig;
        }

        public PadesPolicySpec GetPolicy(PKCertificate certificate)
        {
            // The fixed spec wins; the mapper is used only when no spec was supplied.
            PadesPolicySpec policy = policySpec;

            if (policy == null)
            {
                policy = mapper.GetPolicy(certificate);
            }

            if (trustArbitrator != null)
            {
                // Cleared first so the injected arbitrator is the only one added at this point.
                policy.ClearTrustArbitrators(true);
                policy.AddTrustArbitrator(trustArbitrator, true);
            }

            if (generalConfig.Value.AllowRevocationStatusUnknown)
            {
                policy.SetFailureLevel(ValidationItemTypes.Revocation, ValidationFailureLevels.Warning);
            }

            if (generalConfig.Value.DisableLTV)
            {
                // DisableLTV is a request, not a rule: it is skipped when the policy's own DSS
                // validation demands LTV data.
                var validationDss = policy.SignerSpecs.AttributeValidation.Dss;

                // A null DSS map counts as no requirement. Example: entries with levels Optional
                // and Required keep LTV on even with DisableLTV set, while all Optional turns it
                // off.
                if (validationDss == null || !validationDss.Any(i => i.Value == ValidationRequirementLevels.Required))
                {
                    // Both the signer's attribute generation and the stamper are switched off
                    // together, so neither one adds LTV data on its own.
                    policy.SignerSpecs.AttributeGeneration.EnableLtv = false;
                    policy.StamperSpecs.EnableLtv = false;
                }
            }

            return policy;
        }

    }
}
