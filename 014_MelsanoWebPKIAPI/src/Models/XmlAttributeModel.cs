/*
 * Holds an XML attribute by local name, namespace URI and value.
 */
namespace Melsano.WebPki.CommonApi {
    public class XmlAttributeModel {
        public string LocalName { get; set; }
        public string Value { get; set; }
        public string NamespaceUri { get; set; }
    }
}
