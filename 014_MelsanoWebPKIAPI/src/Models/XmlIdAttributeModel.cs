/*
 * Pairs an element name with the attribute name that serves as its ID.
 */
using Melsano.Pki.Xml;
using System;

namespace Melsano.WebPKI.API.Models {
    public class XmlIdAttributeModel {
        public XmlNodeNameModel Element { get; set; }
        public XmlNodeNameModel Attribute { get; set; }
    }
}
