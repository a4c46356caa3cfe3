/*
 * Maps a signer certificate to the XML signature policy specification to apply.
 */
namespace Melsano.Pki.Xml {
    public interface IXmlPolicyMapper {
        XmlPolicySpec GetPolicy(PKCertificate certificate);
    }
}
