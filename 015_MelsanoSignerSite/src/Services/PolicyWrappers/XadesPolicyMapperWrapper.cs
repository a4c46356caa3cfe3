/*
 * Adjusts the XML signature policy returned by an inner mapper for a certificate. If an arbitrator
 * was injected, it becomes the policy's trust arbitrator in place of the existing ones. An allowed
 * unknown revocation status becomes a warning, and a config switch stops the signer's subject name
 * from being written into the signature.
 */
using Melsano.Pki;
using Melsano.Pki.Xml;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.PolicyWrappers
{
    public class XadesPolicyMapperWrapper : IXmlPolicyMapper
    {
        private readonly IXmlPolicyMapper mapper;
        private readonly IOptions<AppGeneralConfig> generalConfig;
        private readonly ITrustArbitrator trustArbitrator;

        public XadesPolicyMapperWrapper(IXmlPolicyMapper mapper, IOptions<AppGeneralConfig> generalConfig, ITrustArbitrator trustArbitrator)
        {
            this.mapper = mapper;
            this.generalConfig = generalConfig;
            this.trustArbitrator = trustArbitrator;
        }

        public XmlPolicySpec GetPolicy(PKCertificate certificate)
        {
            XmlPolicySpec policy = mapper.GetPolicy(certificate);

            if (trustArbitrator != null)
            {
                // Order matters: clear first, then add, so the injected arbitrator survives.
                policy.ClearTrustArbitrators(true);
                policy.AddTrustArbitrator(trustArbitrator, true);
            }

            if (generalConfig.Value.AllowRevocationStatusUnknown)
            {
                policy.SetFailureLevel(ValidationItemTypes.Revocation, ValidationFailureLevels.Warning);
            }

            // AND with the complement clears only that flag. Other X509Data fields stay as they
            // are, and the operation changes nothing if the flag was already off.
            if (generalConfig.Value.HideSubjectNameInXadesSignatures)
            {
                // remove subject name flag
                policy.Generation.X509DataFields &= ~X509DataFields.SubjectName;
            }

            return policy;
        }

    }
}
