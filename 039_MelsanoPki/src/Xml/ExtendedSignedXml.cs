/*
 * Extends SignedXml so that ID-based references resolve by explicit rules. GetIdElement searches
 * the document and the data of every object added through AddObject. It first looks for elements
 * matched by parent/child rules, then for element names that may carry an Id anywhere, and it
 * throws if more than one element carries the requested Id. PkiComputeSignature and
 * PkiCheckSignature raise a flag for the length of the base call. While the flag is up,
 * GetIdElement exports the found element when its reference uses exclusive canonicalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Pki.Xml {
	/// <summary>
	/// Class that extends <see cref="SignedXml"/> to perform specific functions.
	/// </summary>
	/// 
	internal class ExtendedSignedXml : SignedXml {

		/// <summary>
		/// XML namespace URI
		/// </summary>
		public const string XmlNamespaceUri = "http://www.w3.org/XML/1998/namespace";

		/// <summary>
		/// XML Signature Properties element name (AKA QualifyingProperties)
		/// </summary>
		public const string XmlDsigSignatureProperties = "http://www.w3.org/2000/09/xmldsig#SignatureProperties";

		/// <summary>
		/// These are the XAdES 1.3.2 and 1.4.1 namespaces; the built-in parent rule in GetIdElement
		/// uses the 1.3.2 one.
		/// </summary>
		public const string XadesNamespaceUri = "http://uri.etsi.org/01903/v1.3.2#";
		public const string XadesV141NamespaceUri = "http://uri.etsi.org/01903/v1.4.1#";

		/// <summary>
		/// Optional. When null, GetIdElement falls back to its own list of element names that may
		/// carry an Id.
		/// </summary>
		private XmlIdResolutionTable _idResolutionTable;
		private bool _computingSignature;
		/// <summary>
		/// Objects passed to AddObject, kept so that their data is searched as extra roots in
		/// GetIdElement.
		/// </summary>
		private readonly List<DataObject> _dataObjects = new List<DataObject>();
		private XmlElement _detachedRootElement;

		public ExtendedSignedXml() {
		}

		public ExtendedSignedXml(XmlDocument document) : base(document) {
			_detachedRootElement = document.DocumentElement;
		}

		public ExtendedSignedXml(XmlElement elem) : base(elem) {
			_detachedRootElement = elem;
		}

		public XmlIdResolutionTable IdResolutionTable {
			get { return _idResolutionTable; }
			set { _idResolutionTable = value; }
		}

		/// <summary>
		/// Computes a signature with the _computingSignature flag set.
		/// Resets the _computingSignature flag on exit.
		/// </summary>
		public void PkiComputeSignature() {
			// The finally block clears the flag even when ComputeSignature throws, so GetIdElement
			// calls made outside the two wrappers never export.
			try {
				_computingSignature = true;
				ComputeSignature();
			} finally {
				_computingSignature = false;
			}
		}

		/// <summary>
		/// Verifies a signature with the _computingSignature flag set.
		/// Resets the _computingSignature flag on exit.
		/// </summary>
		public bool PkiCheckSignature(X509Certificate2 certificate, bool verifySignatureOnly) {
			try {
				_computingSignature = true;
				return CheckSignature(certificate, verifySignatureOnly);
			} finally {
				_computingSignature = false;
			}
		}

		/// <summary>
		/// Overriden method that keeps track of objects added with AddObject
		/// </summary>
		/// <param name="dataObject"></param>
		public new void AddObject(DataObject dataObject) {
			base.AddObject(dataObject);
			_dataObjects.Add(dataObject);
		}

		/// <summary>
		/// Overriden method to resolve the references on the XML document.
		/// </summary>
		/// <param name="document">Document in which to look for the element</param>
		/// <param name="idValue">ID value</param>
		/// <returns>The XML element</returns>
		public override XmlElement GetIdElement(XmlDocument document, string idValue) {

			bool exportElement = false;
			if (_computingSignature) {
				/*
				 * If we're using C14N transform, we have to export then re-import the
				 * element to incorporate namespace declarations in scope before c14n (see
				 * ReSign: W3C Conformance of XMLDSIG Processing).
				 * 
				 * This is already being done (according to this c# implementation's authors)
				 * for signature creation, but it's missing in the verification process. The
				 * code is basically the same, the main diff is that we get the _computingSignature
				 * check to see if we need to export. We need to export only when computing a
				 * signature. We're using the resulting boolean to avoid interfering with the rest
				 * of this method.
				 */
				foreach (Reference r in SignedInfo.References) {
					// Substring(1) drops the leading fragment marker, so a Uri of "#props" matches
					// the idValue "props". Only the first matching reference decides whether to
					// export.
					if (
						!string.IsNullOrEmpty(r.Uri) && // not a Reference to the whole document
						r.Uri.Substring(1) == idValue
					) {
						exportElement = XmlUtil.HasExcC14NTransform(r);
						break;
					}
				}
			}

			var allRoots = new List<XmlNode>();
			if (document != null) {
				allRoots.Add(document);
			}
			foreach (DataObject o in _dataObjects) {
				allRoots.AddRange(XmlUtil.GetElements(o.Data));
			}

			var tableElems = new Dictionary<XmlNodeName, XmlNodeName>();
			if (_idResolutionTable != null) {
				foreach (KeyValuePair<XmlNodeName, XmlNodeName> kvp in _idResolutionTable.GetElementRules()) {
					tableElems.Add(kvp.Key, kvp.Value);
				}
			}
			// This rule is added after the table's own rules, so it applies whether or not a table
			// is set. Its child name has no namespace, so SignedProperties in any namespace
			// matches under XAdES 1.3.2 QualifyingProperties.
			tableElems.Add(new XmlNodeName("QualifyingProperties", XadesNamespaceUri), new XmlNodeName("SignedProperties", null));

			List<XmlNodeName> globalIdAttrs;
			if (_idResolutionTable != null) {
				globalIdAttrs = new List<XmlNodeName>(_idResolutionTable.GetGlobalIdAttributes());
			} else {
				globalIdAttrs = new List<XmlNodeName>();
				globalIdAttrs.Add(new XmlNodeName("Object", XmlDsigNamespaceUrl));
				globalIdAttrs.Add(new XmlNodeName("Manifest", null));
				globalIdAttrs.Add(new XmlNodeName("SignedProperties", null));
				globalIdAttrs.Add(new XmlNodeName("Object", null));
			}

			var foundElements = new List<XmlElement>();
			foreach (XmlNode root in allRoots) {

				// first look for "tricky" signed properties elements that require a rename to SignedProperties
				foreach (KeyValuePair<XmlNodeName, XmlNodeName> kvp in tableElems) {
					IEnumerable<XmlElement> elems = getElementsById(root, idValue, kvp.Value, kvp.Key);
					foundElements.AddRange(elems);
				}
				// then look in root for a element of name ID
				foreach (XmlNodeName name in globalIdAttrs) {
					IEnumerable<XmlElement> elems = getElementsById(root, idValue, name);
					// Elements that a rule already covers are dropped here. Otherwise the same
					// element would be counted twice and raise the ambiguity error below.
					IEnumerable<XmlElement> withoutRule = elems.Where(x => !hasRule(x, tableElems));
					foundElements.AddRange(withoutRule);
				}
			}

			if (foundElements.Count > 1) {
				// XMLDSIG specification tells us not to process the signature if there are multiple elements with the same ID
				throw new AmbiguousXmlReference(idValue, foundElements);
			}
			// With exactly one match and an export requested, a standalone copy of the element is
			// returned in place of the live node. Zero matches give null.
			if (foundElements.Count == 1) {
				XmlElement element = foundElements.First();
				if (exportElement) {
					element = XmlUtil.ExportElement(element).DocumentElement;
				}
				return element;
			} else {
				return null;
			}
		}

		private static IEnumerable<XmlElement> getElementsById(XmlNode root, string idValue, XmlNodeName name, XmlNodeName parent = null) {
			// A document has no OwnerDocument, so its own NameTable is used for the namespace
			// manager.
			var nsMgr = new XmlNamespaceManager((root is XmlDocument) ? ((XmlDocument)root).NameTable : root.OwnerDocument.NameTable);

			string nsAttribute = string.Empty;
			if (!string.IsNullOrEmpty(name.Namespace)) {
				nsAttribute = "nameNS:";
				nsMgr.AddNamespace("nameNS", name.Namespace);
			}

			string xpath;
			if (parent == null) {
				xpath = string.Format("//{0}*[(local-name() = '{1}') and (@*[local-name() = 'Id'] = {2})]", nsAttribute, name.LocalName, toXPathLiteral(idValue));
			} else {
				string nsParent = string.Empty;
				if (!string.IsNullOrEmpty(parent.Namespace)) {
					nsParent = "parentNS:";
					nsMgr.AddNamespace("parentNS", parent.Namespace);
				}

				xpath = string.Format("//{0}*[(local-name() = '{1}')]/{2}*[(local-name() = '{3}') and (@*[local-name() = 'Id'] = {4})]",
							new object[] { nsParent, parent.LocalName, nsAttribute, name.LocalName, toXPathLiteral(idValue) });
			}

			return XmlUtil.GetElements(root.SelectNodes(xpath, nsMgr));
		}

		/// <summary>
		/// Quotes the Id as an XPath 1.0 string literal, which has no escape characters. A value
		/// holding both kinds of quote is split into concat parts: a'b"c becomes concat('a', "'",
		/// 'b"c'). A null value becomes ''.
		/// </summary>
		private static string toXPathLiteral(string value) {
			value = value ?? string.Empty;
			if (!value.Contains("'")) {
				return "'" + value + "'";
			}
			if (!value.Contains("\"")) {
				return "\"" + value + "\"";
			}
			return "concat('" + value.Replace("'", "', \"'\", '") + "')";
		}

		/// <summary>
		/// True when the element's parent and the element itself match some rule's key and value by
		/// local name. An empty rule namespace matches any namespace, and an element whose parent
		/// is not an element never matches.
		/// </summary>
		private static bool hasRule(XmlElement element, Dictionary<XmlNodeName, XmlNodeName> rules) {
			var parent = element.ParentNode as XmlElement;
			return parent != null && rules.Any(x =>
				x.Key.LocalName == parent.LocalName && (string.IsNullOrEmpty(x.Key.Namespace) || x.Key.Namespace == parent.NamespaceURI) &&
				x.Value.LocalName == element.LocalName && (string.IsNullOrEmpty(x.Value.Namespace) || x.Value.Namespace == element.NamespaceURI));
		}
	}
}
