using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Melsano.Pki.Xml;

namespace Melsano.Pki.Xml
{
	/// <summary>
	/// Locate XML signature tags
	/// </summary>
	public class XmlSignatureLocator
	{

		private List<XmlSignature> signatures;

		/// <summary>
		/// Instantiates by sending the XML document. From there it locates signatures on the
		/// document.
		/// </summary>
		/// <param name="xmlDocument">The document to be located</param>
		/// <param name="idResolutionTable">Element id attribute resolution, if not set the resolution will be done using simple xml:id.</param>
		public XmlSignatureLocator(XmlDocument xmlDocument, XmlIdResolutionTable idResolutionTable = null)
		{
			XmlNamespaceManager nsm = XmlUtil.CreateNamespaceManager(xmlDocument);
			// The descendant search finds signatures at any depth, including ones nested inside
			// other signatures, in document order.
			var sigElements = xmlDocument
				.SelectNodes(
					String.Format("//ds:{0}", XmlNames.XmlDSig.Signature), nsm)
				.GetElements();

			this.signatures = sigElements
				.Select(e => new XmlSignature(e, idResolutionTable)).ToList();


		}

		/// <summary>
		/// Instantiates by sending an XML document raw data. From there it locates signatures on the
		/// document.
		/// </summary>
		/// <param name="xmlDocument">The raw document to be located</param>
		/// <param name="idResolutionTable">Element id attribute resolution, if not set the resolution will be done using simple xml:id.</param>
		public XmlSignatureLocator(byte[] xmlDocument, XmlIdResolutionTable idResolutionTable = null)
			: this(XmlUtil.LoadXml(xmlDocument), idResolutionTable)
		{
		}

		/// <summary>
		/// Gets list of XML signatures found in the document cloned to avoid modification shortcuts.
		/// Indexing is the same as the order in which they appear in the XML document.
		/// </summary>
		/// <returns>List of all signatures</returns>
		public List<XmlSignature> GetSignatures()
		{
			// Only the list is copied; the XmlSignature objects are shared with this locator.
			return new List<XmlSignature>(this.signatures);
		}

		/// <summary>
		/// Gets list of XML signatures of a particular element.
		/// </summary>
		/// <param name="element">The signed XML element</param>
		/// <returns>List of XML signatures of the element</returns>
		public List<XmlSignature> GetSignaturesOfElement(XmlElement element)
		{
			// Compares element references, so the element must come from the same document
			// instance this locator parsed.
			return this.signatures.FindAll(s => s.SignedEntityType == XmlSignedEntityTypes.XmlElement && s.SignedElement == element);
		}

		/// <summary>
		/// Get XML full signatures.
		/// </summary>
		public List<XmlSignature> GetFullXmlSignatures()
		{
			return this.signatures.FindAll(s => s.SignedEntityType == XmlSignedEntityTypes.FullXml);
		}

		/// <summary>
		/// Get the signed entities and their respective signatures.
		/// </summary>
		public List<XmlSignedEntity> GetSignedEntities()
		{
			// Groups by type and element together, so a full-document signature and an element
			// signature never share a group; group order follows first appearance.
			return this.GetSignatures()
						.GroupBy(s => new Tuple<XmlSignedEntityTypes, XmlElement>(s.SignedEntityType, s.SignedElement))
						.Select(s => new XmlSignedEntity(s.Key.Item1, s.Key.Item2, s))
						.ToList();
		}
	}
	
}
