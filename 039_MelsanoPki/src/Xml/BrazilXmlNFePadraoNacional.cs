using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.XPath;
using BC = Org.BouncyCastle;
using BCX509 = Org.BouncyCastle.Asn1.X509;
using XmlC14N = System.Security.Cryptography.Xml;

namespace Melsano.Pki.Xml
{
	/// <summary>
	/// A policy mapper that always returns the Brazilian NF-e Padrão Nacional XmlPolicySpec
	/// </summary>
	class BrazilXmlNFePadraoNacional : IXmlPolicyMapper
	{
		/// <summary>
		/// Initialize a new BrazilXmlNFePadraoNacional
		/// </summary>
		public BrazilXmlNFePadraoNacional()
		{
		}

		/// <summary>
		/// Given a PKCertificate, returns the XmlPolicySpec that applies to it
		/// </summary>
		/// <param name="signerCert">The signer certificate</param>
		/// <returns>The applicable XmlPolicySpec or null</returns>
		public XmlPolicySpec GetPolicy(PKCertificate signerCert)
		{
			// The signer certificate is ignored, so every signer gets the NF-e Padrão Nacional
			// policy and null is never returned.
			return BrazilXmlPolicySpec.GetNFePadraoNacional();
		}
	}
}
