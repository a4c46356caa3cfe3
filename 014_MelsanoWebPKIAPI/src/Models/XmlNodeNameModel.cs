/*
 * Holds a node name as a local name plus a namespace.
 */
using Melsano.Pki.Xml;

namespace Melsano.WebPKI.API.Models {
    public class XmlNodeNameModel {
        public string LocalName { get; set; }
        public string Namespace { get; set; }
    }
}
