/*
 * Adds XML options: an ID resolution table, one optional specific policy, and a list of acceptable
 * policies.
 */
using Melsano.Pki.Xml;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi {
    public class OpenXmlSignatureRequest : OpenSignatureRequest {
        public XmlIdResolutionTableModel IdResolutionTable { get; set; }
        public XmlPolicies? SpecificPolicy { get; set; }
        public List<XmlPolicies> AcceptablePolicies { get; set; }
    }
}
