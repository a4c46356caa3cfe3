/*
 * Turns a requested XML signature policy into an XmlPolicySpec for a signing certificate. It
 * attaches the caller's trust arbitrator where the chosen builder did not already take it. It is
 * used directly for signing, with generation true by default, and by
 * WebPkiXmlValidationPolicyMapper with generation false.
 */
using Melsano.Pki;
using Melsano.Pki.Xml;
using Melsano.WebPKI.API.Models;

namespace Melsano.WebPKI.API.PKI {
	/// <summary>
	/// Maps the WebPKI API XmlPolicies to .NET XmlPolicySpec and uses the information available at certificate + trust arbitrator to create a
	/// complete policy
	/// </summary>
	public class WebPkiXmlPolicyMapper : IXmlPolicyMapper {
		private ITrustArbitrator trustArbitrator;
		private XmlPolicies policy;
		private bool clearPolicyArbitrators;
        private bool generation;

        public WebPkiXmlPolicyMapper(XmlPolicies policy, ITrustArbitrator trustArbitrator, bool clearPolicyArbitrators, bool generation = true)
        {
            this.clearPolicyArbitrators = clearPolicyArbitrators;
            this.policy = policy;
            this.trustArbitrator = trustArbitrator;
            this.generation = generation;
		}

		public XmlPolicySpec GetPolicy(PKCertificate certificate) {
			XmlPolicySpec spec;

			// When generating, BrazilAdrTempo is refused with CommandNotSupported. No case in the
			// switch below builds it, so with generation off it reaches the default branch and
			// throws CommandInvalidParameter.
			if (generation) {
                switch (policy)
                {
                    case XmlPolicies.BrazilAdrTempo:
                        throw new WebPkiException(string.Format("The policy {0} is not supported for generating signature", policy.ToString()), ErrorCodes.CommandNotSupported);
                }
            }
            
			spec = null;
			// additem is set to false for XmlDSig and XadesBes, whose builders already receive the
			// arbitrator, so clearPolicyArbitrators has no effect for them. BrazilNFe and
			// BrazilAdrBasica are built from the certificate alone and get the arbitrator in the
			// block below.
			bool additem = true;
			switch (policy) {
				case XmlPolicies.XmlDSig:
					spec = XmlPoliciesForGeneration.GetXmlDSigBasic(trustArbitrator).GetPolicy(certificate);
                    additem = false;
                    break;
				case XmlPolicies.BrazilNFe:
					spec = XmlPoliciesForGeneration.GetNFePadraoNacional().GetPolicy(certificate);
					break;
				case XmlPolicies.XadesBes:
                    spec = XmlPoliciesForGeneration.GetXadesBasic(trustArbitrator).GetPolicy(certificate);
                    additem = false;
                    break;
                case XmlPolicies.BrazilAdrBasica:
					spec = XmlPoliciesForGeneration.GetPkiBrazilAdrBasica(true).GetPolicy(certificate);
					break;
                default:
					throw new WebPkiException("Unknown policy " + policy.ToString(), ErrorCodes.CommandInvalidParameter);
			}

            if (additem)
            {
                if (clearPolicyArbitrators)
                {
                    spec.ClearTrustArbitrators(false);
                }
                spec.AddTrustArbitrator(trustArbitrator, false);
            }
           
			spec.GetCertificateStore();
			return spec;
		}
	}
}
