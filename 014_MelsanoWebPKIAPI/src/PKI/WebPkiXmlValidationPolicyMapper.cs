/*
 * Chooses the XML policy for validating an existing signature. A fixed policy is handed to
 * WebPkiXmlPolicyMapper in validation mode, with the signature's signing certificate. Otherwise, a
 * catalog of acceptable Brazilian ADR versions picks a policy from the signature itself, and the
 * caller's trust arbitrator is then added to that choice.
 */
using Melsano.Pki;
using Melsano.Pki.Xml;
using Melsano.WebPKI.API.Models;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.WebPKI.API.PKI
{
    /// <summary>
    /// Maps the WebPKI API XmlPolicies to .NET XmlPolicySpec and uses the information available at signer info + trust arbitrator to create a
    /// complete policy
    /// </summary>
	public class WebPkiXmlValidationPolicyMapper : IXmlPolicyMapperBySignature {
		private ITrustArbitrator trustArbitrator;
		private bool clearPolicyArbitrators;
		private IEnumerable<XmlPolicies> acceptablePolicies;
		private XmlPolicies? specificPolicy;

        /// <summary>
        /// Unlike the CAdES signer-info mapper, this constructor accepts a null specific policy
        /// together with a null or empty list. In that case, no policies are added to the catalog.
        /// </summary>
        public WebPkiXmlValidationPolicyMapper(XmlPolicies? specificPolicy, IEnumerable<XmlPolicies> acceptablePolicies, ITrustArbitrator trustArbitrator, bool clearPolicyArbitrators)
        {
            this.trustArbitrator = trustArbitrator;
            this.clearPolicyArbitrators = clearPolicyArbitrators;
            this.specificPolicy = specificPolicy;
            this.acceptablePolicies = acceptablePolicies;
        }

        public XmlPolicySpec GetPolicy(XmlSignature signature) {
			if (specificPolicy != null) {
				var mapper = new WebPkiXmlPolicyMapper(specificPolicy.Value, trustArbitrator, clearPolicyArbitrators, false);
                return mapper.GetPolicy(signature.SigningCertificate);
			}

			// if no specific policy is passed, use the outermost signature to determine the policy, then iterate
			XmlAcceptablePoliciesCatalog acceptablePoliciesCatalog = new XmlAcceptablePoliciesCatalog((IEnumerable<XmlPolicySpec>)null);
            XmlPolicySpec policy;
			// Each listed level adds two versions, V22 and V23. Any other value, including
			// XmlDSig, XadesBes and BrazilNFe, throws CommandInvalidParameter instead of being
			// skipped.
			if (acceptablePolicies != null && acceptablePolicies.Any()){
				foreach (XmlPolicies p in acceptablePolicies) {
					switch (p) {
						case XmlPolicies.BrazilAdrBasica:
							acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrBasicaV22(true));
							acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrBasicaV23(true));
							break;
						case XmlPolicies.BrazilAdrTempo:
							acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrTempoV22());
							acceptablePoliciesCatalog.AddPolicy(BrazilXmlPolicySpec.GetAdrTempoV23());
							break;
						default:
							throw new WebPkiException(string.Format("Unknown policy {0}", p.ToString()), ErrorCodes.CommandInvalidParameter);
					}
				}
            }
			policy = acceptablePoliciesCatalog.GetPolicy(signature);

			// ClearTrustArbitrators is called with true here, while the certificate-based XML
			// mapper passes false. The arbitrator is added either way.
			if (clearPolicyArbitrators) {
				policy.ClearTrustArbitrators(true);
			}
			policy.AddTrustArbitrator(trustArbitrator, false);
			return policy;
		}
	}
}
