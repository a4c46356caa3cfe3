/*
 * Wraps one fixed XmlPolicySpec as both a certificate-based and a signature-based policy mapper;
 * both GetPolicy overloads ignore their argument and return the stored policy.
 */
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml.Schema;
using System.Security.Cryptography;
using Melsano.Pki.Util;

namespace Melsano.Pki.Xml {
	/// <summary>
	/// An IXmlPolicyMapper that always returns the same provided policy.
	/// </summary>
	internal class XmlStaticPolicyMapper : IXmlPolicyMapper, IXmlPolicyMapperBySignature {

		/// <summary>
		/// Stored unchecked by the constructor, so a null policy is returned as null by both
		/// lookups.
		/// </summary>
		private XmlPolicySpec _policy;

		public XmlStaticPolicyMapper(XmlPolicySpec policy) {
			_policy = policy;
		}

		public XmlPolicySpec GetPolicy(PKCertificate certificate) {
			return _policy;
		}

		public XmlPolicySpec GetPolicy(XmlSignature signature) {
			return _policy;
		}
	}
}
