/*
 * Factory methods that each return a new IXmlPolicyMapper for signing. The two generic ones wrap a
 * single XmlPolicySpec in XmlStaticPolicyMapper, and the rest create their own mapper classes.
 */
namespace Melsano.Pki.Xml
{
	/// <summary>
	/// Provides access to common signature policies for signature generation.
	/// </summary>
	public static class XmlPoliciesForGeneration
	{
		public static IXmlPolicyMapper GetXmlDSigBasic(ITrustArbitrator trustArbitrator = null)
		{
			return new XmlStaticPolicyMapper(XmlPolicySpec.GetXmlDSigBasic(trustArbitrator));
		}

		public static IXmlPolicyMapper GetXadesBasic(ITrustArbitrator trustArbitrator = null)
		{
			// The true argument differs from the false passed by
			// XmlPoliciesForValidation.GetXadesBasic; its effect lies in
			// XmlPolicySpec.GetXadesBasic.
			return new XmlStaticPolicyMapper(XmlPolicySpec.GetXadesBasic(trustArbitrator, true));
		}

		public static IXmlPolicyMapper GetPkiBrazilAdrBasica(bool includeSigningTime = true)
		{
			return new IcpBrasilXmlAdrBasicaPolicyMapper(includeSigningTime);
		}

		public static IXmlPolicyMapper GetPkiBrazilAdrTempo()
		{
			return new IcpBrasilXmlAdrTempoPolicyMapper();
		}

		public static IXmlPolicyMapper GetPkiBrazilAdrCompleta()
		{
			return new IcpBrasilXmlAdrCompletaPolicyMapper();
		}

		public static IXmlPolicyMapper GetPkiBrazilAdrArquivamento()
		{
			return new IcpBrasilXmlAdrArquivamentoPolicyMapper();
		}

		public static IXmlPolicyMapper GetNFePadraoNacional()
		{
			return new BrazilXmlNFePadraoNacional();
		}
	}
}
