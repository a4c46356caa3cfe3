/*
 * Decorates an XML signature policy mapper: the spec from the inner mapper gets the injected trust
 * arbitrator in place of the existing ones, revocation status failures become acceptable warnings
 * when AllowRevocationStatusUnknown is set, and HideSubjectNameInXadesSignatures strips the
 * subject name from the generated X509 data. The adjusted spec is the same object the mapper
 * returned.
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
            var policySpec = mapper.GetPolicy(certificate);

            if (trustArbitrator is not null)
            {
                policySpec.ClearTrustArbitrators();
                policySpec.AddTrustArbitrator(trustArbitrator);
            }

            if (generalConfig.Value.AllowRevocationStatusUnknown)
                policySpec.SetFailureLevel(ValidationItemTypes.RevocationStatus, ValidationFailureLevels.AcceptableWarning);

            if (generalConfig.Value.HideSubjectNameInXadesSignatures)
                policySpec.Generation.X509DataFields &= ~X509DataFields.SubjectName; // Removes SubjectName from generated signatures

            return policySpec;
        }
    }
}
