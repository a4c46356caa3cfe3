/*
 * Adds XML input: namespaces, where the signature element goes by id or location, the policy and
 * signer type, the elements to sign by one id, several ids or an XPath, and an ID resolution
 * table.
 */
using Melsano.Pki.Xml;
using System.Collections.Generic;

namespace Melsano.WebPKI.API.Models {
    public class SignXmlRequest : SignRequestBase {
        public List<NamespaceModel> Namespaces { get; set; }
        public string SignatureElementId { get; set; }
        public XmlElementLocationModel SignatureElementLocation { get; set; }
        public XmlPolicies Policy { get; set; }
        public XmlSignedEntityTypes SignerType { get; set; }
        public string ToSignElementId { get; set; }
        public List<string> ToSignElementsIds { get; set; }
        public string ToSignElementsXPath { get; set; }
        public XmlIdResolutionTableModel IdResolutionTable { get; set; }
    }
}
