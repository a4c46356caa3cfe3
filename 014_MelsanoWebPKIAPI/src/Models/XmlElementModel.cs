/*
 * Holds an XML element's local name, namespace URI and attribute models.
 */
using System.Collections.Generic;

namespace Melsano.WebPKI.API.Models {
    public class XmlElementModel {
        public string LocalName { get; set; }
        public List<XmlAttributeModel> Attributes { get; set; }
        public string NamespaceUri { get; set; }
    }
}
