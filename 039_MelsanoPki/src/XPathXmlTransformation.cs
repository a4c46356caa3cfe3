/*
 * Turns an XPath expression and optional namespace declarations into a .NET XmlDsigXPathTransform
 * for XML signatures. Without an expression, it defaults to one that keeps every node outside
 * Signature elements. GetTransform builds a detached XPath element that carries the namespace
 * declarations and the expression as its text, then loads that element into the transform.
 */
using System;
using System.Linq;
using System.Xml;
using System.Security.Cryptography.Xml;
using Melsano.Pki.Xml;
using BC = Org.BouncyCastle;
using Melsano.Pki.Asn1;
using Org.BouncyCastle.Asn1.X9;

namespace Melsano.Pki
{
    internal class XPathXmlTransformation : XmlTransformation
    {
        private readonly string xpath;
        private readonly Melsano.Pki.Xml.NamespaceManager nsm;

        internal XPathXmlTransformation(string xpath = null, Melsano.Pki.Xml.NamespaceManager nsm = null)
        {
            // The default drops each Signature element and all its descendants; its prefix only
            // resolves because GetTransform declares it.
            this.xpath = xpath ?? $"not(ancestor-or-self::{XmlNames.XmlDSig.Signature.Prefix}:{XmlNames.XmlDSig.Signature.LocalName})";
            this.nsm = nsm;
        }

        /// <summary>
        /// Name and Uri both return the XPath recommendation URI that identifies this transform
        /// algorithm.
        /// </summary>
        public override string Name { get { return "http://www.w3.org/TR/1999/REC-xpath-19991116"; } }
        public override string Uri { get { return "http://www.w3.org/TR/1999/REC-xpath-19991116"; } }

        public string Xpath { get { return xpath; } }
        public Melsano.Pki.Xml.NamespaceManager Nsm { get { return nsm; } }

        internal override Transform GetTransform()
        {
            // Use native transformation from .NET
            var xElem = new XmlDocument().CreateElement(XmlNames.XmlDSig.XPath.LocalName);
            // The Signature prefix used by the default expression is bound to the XML-DSig namespace;
            // declarations from the namespace manager below take precedence.
            xElem.SetAttribute($"xmlns:{XmlNames.XmlDSig.Signature.Prefix}", XmlNames.XmlDSig.Signature.Namespace);
            // A null manager or null namespace list simply adds no extra declarations.
            Nsm?.Namespaces?.ForEach(ns => 
            {
                xElem.SetAttribute($"xmlns:{ns.Prefix}", ns.Uri);
            });
            xElem.InnerText = Xpath;
            var xpathTransformation = new XmlDsigXPathTransform();
            // LoadInnerXml expects a node list, so selecting "." wraps the element itself as the
            // only node.
            xpathTransformation.LoadInnerXml(xElem.SelectNodes("."));
            return xpathTransformation;
        }
    }
}
