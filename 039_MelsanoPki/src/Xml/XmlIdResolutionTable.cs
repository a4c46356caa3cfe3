/*
 * Stores the rules for which attributes identify an element when a reference URI is resolved.
 * There are global ID attributes for any element, plus per-element overrides keyed by element
 * name. XmlElementSigner sets the table on ExtendedSignedXml, and the internal getters expose the
 * stored rules.
 */
using System.Collections.Generic;

namespace Melsano.Pki.Xml
{
    public class XmlIdResolutionTable
    {
        private Dictionary<XmlNodeName, XmlNodeName> _elementRules;
        private List<XmlNodeName> _globalIdAttributes;

        public XmlIdResolutionTable(bool includeXmlIdGlobalAttribute = true)
        {
            _elementRules = new Dictionary<XmlNodeName, XmlNodeName>();
            _globalIdAttributes = new List<XmlNodeName>();

            // By default the list starts with "Id" in the XML-DSig namespace; passing false starts
            // it empty.
            if (includeXmlIdGlobalAttribute)
            {
                _globalIdAttributes.Add(new XmlNodeName("Id", "http://www.w3.org/2000/09/xmldsig#"));
            }
        }

        public void AddGlobalIdAttribute(string idAttributeLocalName,
                string idAttributeNamespace = null)
        {
            _globalIdAttributes.Add(new XmlNodeName(idAttributeLocalName,
                    idAttributeNamespace));
        }

        public void SetElementIdAttribute(string elementLocalName,
                string elementNamespace, string idAttributeLocalName,
                string idAttributeNamespace = null)
        {
            // Indexer assignment, so a second rule for an element name equal by value in
            // XmlNodeName replaces the first, while AddGlobalIdAttribute appends and keeps
            // duplicates.
            _elementRules[new XmlNodeName(elementLocalName, elementNamespace)] =
                    new XmlNodeName(idAttributeLocalName, idAttributeNamespace);
        }

        internal IEnumerable<XmlNodeName> GetGlobalIdAttributes()
        {
            return _globalIdAttributes;
        }

        internal IDictionary<XmlNodeName, XmlNodeName> GetElementRules()
        {
            return _elementRules;
        }
    }
}
