/*
 * Plain settable models for an XML element: where to place one, by XPath and insertion option, and
 * its name, namespace and attributes.
 */
using Melsano.Pki.Xml;
using System.Collections.Generic;

namespace Melsano.WebPki.CommonApi
{
    public class XmlElementLocationModel
    {
        public string XPath { get; set; }

        public XmlInsertionOptions InsertionOption { get; set; }
    }

    public class XmlElementModel
    {
        public string LocalName { get; set; }

        public List<XmlAttributeModel> Attributes { get; set; }

        public string NamespaceUri { get; set; }
    }
}
