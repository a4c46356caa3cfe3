/*
 * Factory methods that each return a new IXmlPolicyMapperBySignature for checking signatures. The
 * basic ones wrap one fixed policy, and the NFe one adapts a certificate-based mapper. The Brazil
 * ones build an XmlAcceptablePoliciesCatalog, which looks up the policy named by each signature's
 * SigPolicyId and throws UnacceptableSignaturePolicyException when that id is missing or unknown.
 */
using System.Collections.Generic;

namespace Melsano.Pki.Xml
{
	/// <summary>
	/// Provides access to common signature policies for signature validation.
	/// </summary>
	public static class XmlPoliciesForValidation
	{
		public static IXmlPolicyMapperBySignature GetXadesBasic(ITrustArbitrator trustArbitrator = null)
		{
			return new XmlStaticPolicyMapper(XmlPolicySpec.GetXadesBasic(trustArbitrator, false));
		}

        public static IXmlPolicyMapperBySignature GetXmlDSigBasic(ITrustArbitrator trustArbitrator = null)
        {
            return new XmlStaticPolicyMapper(XmlPolicySpec.GetXmlDSigBasic(trustArbitrator));
        }

        public static IXmlPolicyMapperBySignature GetNFePadraoNacional()
		{
			// The adapter picks the policy from the signing certificate alone and ignores the rest
			// of the signature.
			return new XmlPolicyMapperBySignatureFromSimpleMapper(new BrazilXmlNFePadraoNacional());
		}

        public static IXmlPolicyMapperBySignature GetPkiBrazil()
		{
            // Builds a new catalog on each call from fourteen specs; AddPolicy throws if any two
            // of them share a SigPolicyId.
            return new XmlAcceptablePoliciesCatalog(new List<XmlPolicySpec>
            {
                BrazilXmlPolicySpec.GetAdrBasicaV22(true),
                BrazilXmlPolicySpec.GetAdrBasicaV23(true),
                BrazilXmlPolicySpec.GetAdrBasicaV24(true),
                BrazilXmlPolicySpec.GetAdrBasicaV25(true),

                BrazilXmlPolicySpec.GetAdrTempoV22(),
                BrazilXmlPolicySpec.GetAdrTempoV23(),
                BrazilXmlPolicySpec.GetAdrTempoV24(),
                BrazilXmlPolicySpec.GetAdrTempoV25(),

                BrazilXmlPolicySpec.GetAdrCompletaV23(),
                BrazilXmlPolicySpec.GetAdrCompletaV24(),
                BrazilXmlPolicySpec.GetAdrCompletaV25(),

                BrazilXmlPolicySpec.GetAdrArquivamentoV23(),
                BrazilXmlPolicySpec.GetAdrArquivamentoV24(),
                BrazilXmlPolicySpec.GetAdrArquivamentoV25(),
            });
		}

        public static IXmlPolicyMapperBySignature GetPkiBrazilWithSignerCertificateProtection()
        {
            // The same list as GetPkiBrazil minus the four AdrBasica specs, so a signature naming
            // one of those is rejected with UnacceptableSignaturePolicyException.
            return new XmlAcceptablePoliciesCatalog(new List<XmlPolicySpec>
            {
                BrazilXmlPolicySpec.GetAdrTempoV22(),
                BrazilXmlPolicySpec.GetAdrTempoV23(),
                BrazilXmlPolicySpec.GetAdrTempoV24(),
                BrazilXmlPolicySpec.GetAdrTempoV25(),

                BrazilXmlPolicySpec.GetAdrCompletaV23(),
                BrazilXmlPolicySpec.GetAdrCompletaV24(),
                BrazilXmlPolicySpec.GetAdrCompletaV25(),

                BrazilXmlPolicySpec.GetAdrArquivamentoV23(),
                BrazilXmlPolicySpec.GetAdrArquivamentoV24(),
                BrazilXmlPolicySpec.GetAdrArquivamentoV25()
            });
        }
	}
}
