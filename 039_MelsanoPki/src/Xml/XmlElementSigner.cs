using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Melsano.Pki.Xml
{
    /// <summary>
    /// Signer for some element of an XML document.
    /// </summary>
    public class XmlElementSigner : XmlSigner
    {
        #region ISignature implementation

        /// <summary>
        /// Gets the type of the signed entities.
        /// </summary>
        /// <returns>The type of the signed entities.</returns>
        private protected override XmlSignedEntityTypes GetToBeSignedEntityType()
        {
            return XmlSignedEntityTypes.XmlElement;
        }

        #endregion

        #region Instance state

        /// <summary>
        /// The element Id for the element to be signed.
        /// </summary>
        private string _toSignElementId;

        /// <summary>
        /// The XPath expression used to identify the element to sign.
        /// </summary>
        private string _toSignElementXPath = null;

        /// <summary>
        /// The namespace manager used to resolve the namespaces of the
        /// XPath expression <see cref="_toSignElementXPath" />.
        /// </summary>
        private NamespaceManager _toSignElementNSM = null;

        /// <summary>
        /// The ID resolution table to use when resolving the reference
        /// URI.
        /// </summary>
        private XmlIdResolutionTable _idResolutionTable;

        /// <summary>
        /// The XML element that represents the data to sign.
        /// </summary>
        private XmlElement _toSignElement;

        #endregion

        #region Document/element identification

        /// <summary>
        /// Determines which element is to be signed by its Id.
        /// </summary>
        /// <param name="elementId">The Id of the element to be signed.</param>
        public void SetToSignElementId(string elementId)
        {
            _toSignElementId = elementId;
        }

        /// <summary>
        /// Determines which element is to be signed by its XPath expression.
        /// </summary>
        /// <remarks>
        /// If the XPath expression evaluates to more than one element then
        /// the first element is selected, unless that element does not have an
        /// Id, a xml:id attribute, etc (i.e. elements must have some attribute
        /// declared in an XML DTD or XML Schema to be identified, to the sorry
        /// of those that disregarded the problems of signing XML documents and
        /// blindly signed the resulting XML element).
        /// </remarks>
        /// <param name="xpath">The XPath.</param>
        /// <param name="namespaceMan">The namespace manager.</param>
        public void SetToSignElementXPath(string xpath, NamespaceManager namespaceMan)
        {
            _toSignElementXPath = xpath;
            _toSignElementNSM = namespaceMan;
        }

        /// <summary>
        /// Sets the table used to identify global identifier attributes and
        /// custom attributes for elements to override the default uncertain
        /// "Id" approach.
        /// </summary>
        /// <param name="idResolutionTable">The ID resolution table.</param>
        public void SetIdResolutionTable(XmlIdResolutionTable idResolutionTable)
        {
            _idResolutionTable = idResolutionTable;
        }

        #endregion

        #region Signature generation

        /// <summary>
        /// Either an element id or an XPath must be set; the id takes precedence when both are
        /// given.
        /// </summary>
        protected override void VerifyParameters(bool computeSignature)
        {
            base.VerifyParameters(computeSignature);
            
            if (xmlDocument == null)
            {
                throw new InvalidOperationException("Document to be signed was not set");
            }

            if (_toSignElementId == null && _toSignElementXPath == null)
            {
                throw new InvalidOperationException("Element to be signed was not set");
            }
        }

        /// <summary>
        /// Adds the references to a SignedXml object according to the
        /// nature of the object being signed.
        /// </summary>
        /// <param name="signedXml">The SignedXml object where the
        /// references should be included.</param>
        protected override void AddReferences(SignedXml signedXml,
                DigestAlgorithm digestAlgorithm, XmlPolicySpec policy)
        {
            // Custom id resolution only works with ExtendedSignedXml, since plain SignedXml has no
            // table to receive it.
            if (_idResolutionTable != null)
            {
                if (!(signedXml is ExtendedSignedXml))
                {
                    throw new NotSupportedException();
                }
                ((ExtendedSignedXml)signedXml).IdResolutionTable = _idResolutionTable;
            }

            /* if the _toSignElementId is not set, locate the XML element to
             * sign by the XPath expression */
            if (_toSignElementId == null)
            {
                // create a namespace manager for the XPath evaluation

                XmlNamespaceManager nsman = XmlUtil.CreateAndPopulateNamespaceManager(xmlDocument,
                        _toSignElementNSM);

                // evaluate the XPath expression on the XML document

                IEnumerable<XmlElement> candidateElements;
                // Only elements are kept from the node list; text or attribute matches are
                // ignored.
                candidateElements = XmlUtil.GetElements(
                        xmlDocument.SelectNodes(_toSignElementXPath, nsman));

                // select the element _toSignElement as the first element
                // with an id

                if (candidateElements == null)
                {
                    throw new InvalidOperationException(
                            String.Format("No valid XML elements found for XPath \"{0}\" and namespace manager \"{1}\"",
                            _toSignElementXPath, _toSignElementNSM));
                }

                // Picks the first candidate that carries an id attribute, skipping earlier ones
                // without one, because a reference URI "#id" needs an id to point to.
                foreach (XmlElement e in candidateElements)
                {
                    if (TryGetElementId(e, out _toSignElementId))
                    {
                        break;
                    }
                }


                // Reached when the XPath matched elements but none had Id, id, eid or data-eid.
                if (_toSignElementId == null)
                {
                    throw new InvalidOperationException(
                            String.Format("None of the XML elements selected by XPath \"{0}\" and namespace manager \"{1}\" has any of the attributes Id, id, eid",
                            _toSignElementXPath, _toSignElementNSM));
                }
            }

            // instantiate a reference for the XML element to be signed
            Reference reference = new Reference()
            {
                Uri = "#" + _toSignElementId,
                DigestMethod = digestAlgorithm.XmlUri
            };

            // NOTE : we could select any candidate element instead of the
            // first, but other implementations of XML signature don't support
            // subtree references, so we'll stick with the first.
            _toSignElement = signedXml.GetIdElement(xmlDocument, _toSignElementId);

            // Normalize the XML element.
            XmlUtil.RemovePotentialFailureAttributes(_toSignElement);

            // Transformations must be added before the reference is registered with SignedXml so
            // they take part in the digest.
            FulfillTransformations(reference);

            signedXml.AddReference(reference);
        }

        /// <summary>
        /// Only the element id crosses between signing steps; the element itself is looked up again
        /// from the document.
        /// </summary>
        protected override byte[] GetToSignEntityTransferData()
        {
            return System.Text.Encoding.UTF8.GetBytes(_toSignElementId);
        }

        protected override void SetToSignEntityTransferData(byte[] transferData)
        {
            _toSignElementId = System.Text.Encoding.UTF8.GetString(transferData);
        }

        protected override void InsertSignatureElement(XmlElement signatureElement, string xpath,
                XmlInsertionOptions insertionOption)
        {
            // By default the signature becomes the last child of the signed element's parent, i.e.
            // a sibling of that element.
            if (xpath == null)
            {
                /* default insertion point */
                xpath = ".";
                insertionOption = XmlInsertionOptions.AppendSibling;
            }

            /* create a namespace manager for the xml document */

            XmlNamespaceManager nsman = XmlUtil.CreateNamespaceManager(xmlDocument);

            /* add user-declared namespaces */

            if (namespaceMan != null && namespaceMan.Namespaces.ListAny())
            {
                namespaceMan.Namespaces.ForEach(n => nsman.AddNamespace(n.Prefix,
                        n.Uri));
            }

            /* select the node */

            XmlNode node = _toSignElement.SelectSingleNode(xpath, nsman);

            // The XPath is evaluated relative to the signed element, so sibling options insert
            // next to the selected node, not next to the signed element.
            switch (insertionOption)
            {
                case XmlInsertionOptions.AppendChild:
                    node.AppendChild(signatureElement);
                    break;

                case XmlInsertionOptions.PrependChild:
                    node.PrependChild(signatureElement);
                    break;

                case XmlInsertionOptions.AppendSibling:
                    node.ParentNode.AppendChild(signatureElement);
                    break;

                case XmlInsertionOptions.PrependSibling:
                    node.ParentNode.PrependChild(signatureElement);
                    break;
            }
        }

        #endregion Signature generation

        #region Private methods

        /// <summary>
        /// Attribute names are tried in this order; for example an element with both "id" and "eid"
        /// yields the value of "id".
        /// </summary>
        private bool TryGetElementId(XmlElement element, out string elementId)
        {
            elementId = null;

            var idAttributeLocalName = new[] { "Id", "id", "eid", "data-eid" }.FirstOrDefault(
                    r => element.HasAttribute(r));

            if (idAttributeLocalName != null)
            {
                elementId = element.GetAttribute(idAttributeLocalName);
                return true;
            }

            return false;

        }

        #endregion
    }
}
