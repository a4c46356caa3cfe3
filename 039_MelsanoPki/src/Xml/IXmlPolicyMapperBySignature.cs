/*
 * Chooses the XML policy specification from an XML signature instead of a certificate.
 */
namespace Melsano.Pki.Xml {
    public interface IXmlPolicyMapperBySignature {
        XmlPolicySpec GetPolicy(XmlSignature signature);
    }
}
