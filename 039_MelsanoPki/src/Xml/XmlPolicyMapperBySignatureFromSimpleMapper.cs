/*
 * Adapts a certificate-based IXmlPolicyMapper to the by-signature interface by passing on only the
 * signature's signing certificate.
 */
namespace Melsano.Pki.Xml
{
	internal class XmlPolicyMapperBySignatureFromSimpleMapper : IXmlPolicyMapperBySignature
	{
		private IXmlPolicyMapper _mapper;
		public XmlPolicyMapperBySignatureFromSimpleMapper(IXmlPolicyMapper mapper)
		{
			_mapper = mapper;
		}

		public XmlPolicySpec GetPolicy(XmlSignature signature)
		{
			return _mapper.GetPolicy(signature.SigningCertificate);
		}
	}
}
