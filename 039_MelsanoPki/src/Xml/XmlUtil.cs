using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Melsano.Pki.Xml {
	/// <summary>
	/// XML helpers of the signers and signatures: loading and encoding documents, child lookups,
	/// namespace managers and the canonical bytes that are digested and signed.
	/// </summary>
	internal static class XmlUtil {

		/// <summary>
		/// An XML name (NCName) usable as an Id.
		/// </summary>
		public static readonly Regex XmlNameRegex = new Regex(@"^[A-Za-z_][A-Za-z0-9_.\-]*$");

		public static XmlDocument LoadXml(byte[] content) {
			var doc = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
			using (var stream = new MemoryStream(content))
			using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) {
				doc.Load(reader);
			}
			return doc;
		}

		/// <summary>
		/// The document as UTF-8 (no byte order mark), whitespace kept.
		/// </summary>
		public static byte[] EncodeXml(XmlDocument doc) {
			using (var stream = new MemoryStream()) {
				using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), OmitXmlDeclaration = !(doc.FirstChild is XmlDeclaration) })) {
					doc.Save(writer);
				}
				return stream.ToArray();
			}
		}

		public static byte[] FromBase64(string text) {
			return Convert.FromBase64String(Regex.Replace(text ?? string.Empty, @"\s", string.Empty));
		}

		/// <summary>
		/// The child elements with the given local name; a prefix in the name ("default:Name") is
		/// ignored. A null node has none.
		/// </summary>
		public static IEnumerable<XmlNode> GetChilds(XmlNode node, string name) {
			if (node == null) {
				return Enumerable.Empty<XmlNode>();
			}
			var localName = name.Substring(name.IndexOf(':') + 1);
			return node.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == localName).ToList();
		}

		public static XmlNode GetFirstChild(XmlNode node, string name) {
			return GetChilds(node, name).FirstOrDefault();
		}

		/// <summary>
		/// The elements of a node list; other nodes (text, attributes) are left out.
		/// </summary>
		public static List<XmlElement> GetElements(this XmlNodeList nodes) {
			return nodes == null ? new List<XmlElement>() : nodes.OfType<XmlElement>().ToList();
		}

		/// <summary>
		/// A namespace manager with the prefixes the code's XPath expressions use: ds/xdsig
		/// (XMLDSig), xades (XAdES 1.3.2) and xades141.
		/// </summary>
		public static XmlNamespaceManager CreateNamespaceManager(XmlDocument doc) {
			var nsm = new XmlNamespaceManager(doc.NameTable);
			nsm.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
			nsm.AddNamespace("xdsig", SignedXml.XmlDsigNamespaceUrl);
			nsm.AddNamespace("xades", ExtendedSignedXml.XadesNamespaceUri);
			nsm.AddNamespace("xades141", ExtendedSignedXml.XadesV141NamespaceUri);
			return nsm;
		}

		public static XmlNamespaceManager CreateAndPopulateNamespaceManager(XmlDocument doc, NamespaceManager namespaces) {
			var nsm = CreateNamespaceManager(doc);
			if (namespaces != null) {
				foreach (var ns in namespaces.Namespaces) {
					nsm.AddNamespace(ns.Prefix, ns.Uri);
				}
			}
			return nsm;
		}

		/// <summary>
		/// Appends a new child element with the given name (no prefix) and returns it.
		/// </summary>
		public static XmlElement CreateAndAppendChild(this XmlElement parent, XmlName name) {
			var child = parent.OwnerDocument.CreateElement(null, name.LocalName, name.Namespace);
			parent.AppendChild(child);
			return child;
		}

		public static void DiscardComments(XmlDocument doc) {
			foreach (var comment in doc.SelectNodes("//comment()").Cast<XmlNode>().ToList()) {
				comment.ParentNode.RemoveChild(comment);
			}
		}

		/// <summary>
		/// Which attributes the original removed before signing is not known from the code; none is
		/// removed here.
		/// </summary>
		public static void RemovePotentialFailureAttributes(XmlElement element) {
		}

		public static bool HasExcC14NTransform(Reference reference) {
			foreach (Transform transform in reference.TransformChain) {
				if (transform is XmlDsigExcC14NTransform) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The element in a document of its own, with the namespaces in scope at its place
		/// declared on it.
		/// </summary>
		public static XmlDocument ExportElement(XmlElement element) {
			var doc = new XmlDocument { PreserveWhitespace = true };
			var copy = (XmlElement)doc.ImportNode(element, true);
			for (var parent = element.ParentNode as XmlElement; parent != null; parent = parent.ParentNode as XmlElement) {
				foreach (XmlAttribute attr in parent.Attributes) {
					if ((attr.Prefix == "xmlns" || attr.Name == "xmlns") && !copy.HasAttribute(attr.Name)) {
						copy.SetAttribute(attr.Name, attr.Value);
					}
				}
			}
			doc.AppendChild(copy);
			return doc;
		}

		/// <summary>
		/// The canonical form of a node by the given canonicalization.
		/// </summary>
		public static byte[] GetCanonicalBytes(XmlNode node, XmlTransformation c14nMethod, XmlNamespaceManager ns) {
			var doc = node as XmlDocument ?? ExportElement((XmlElement)node);
			var transform = c14nMethod.GetTransform();
			transform.LoadInput(doc);
			return readOutput(transform);
		}

		/// <summary>
		/// The canonical SignedInfo, either in its document (with the namespaces in scope) or on its
		/// own; a signature may have been made either way.
		/// </summary>
		public static byte[] GetCanonicalSignedInfoBytes(SignedInfo signedInfo, bool inContext) {
			var element = signedInfo.GetXml();
			var transform = signedInfo.CanonicalizationMethodObject;
			XmlDocument doc;
			if (inContext) {
				doc = ExportElement(element);
			} else {
				doc = new XmlDocument { PreserveWhitespace = true };
				doc.AppendChild(doc.ImportNode(element, true));
			}
			transform.LoadInput(doc);
			return readOutput(transform);
		}

		/// <summary>
		/// The bytes a reference digests: the referenced document or element (found by Id) after
		/// the reference's transforms, canonicalized (C14N) when the transforms end in XML. With
		/// exportElement the element is taken out with its namespaces in scope; with
		/// keepComments, the comments of a same-document reference are kept.
		/// </summary>
		public static byte[] GetCanonicalReferenceBytes(SignedXml signedXml, XmlDocument doc, Reference reference, XmlNamespaceManager ns, bool exportElement, bool keepComments) {
			object input;
			if (string.IsNullOrEmpty(reference.Uri)) {
				input = doc;
			} else if (reference.Uri.StartsWith("#")) {
				var element = signedXml.GetIdElement(doc, reference.Uri.Substring(1));
				if (element == null) {
					throw new System.Security.Cryptography.CryptographicException("Referenced element not found: " + reference.Uri);
				}
				input = exportElement ? ExportElement(element) : element.SelectNodes("descendant-or-self::node()|descendant-or-self::node()/@*");
			} else {
				throw new NotSupportedException("Only same-document references are canonicalized here: " + reference.Uri);
			}
			if (!keepComments && input is XmlDocument) {
				var copy = (XmlDocument)((XmlDocument)input).Clone();
				DiscardComments(copy);
				input = copy;
			}
			foreach (Transform transform in reference.TransformChain) {
				transform.LoadInput(input);
				input = transform.GetOutput();
			}
			if (input is Stream) {
				using (var ms = new MemoryStream()) {
					((Stream)input).CopyTo(ms);
					return ms.ToArray();
				}
			}
			var c14n = new XmlDsigC14NTransform(keepComments);
			c14n.LoadInput(input);
			return readOutput(c14n);
		}

		/// <summary>
		/// Whether a policy digest mismatch is a known, accepted one. No such policy is known from
		/// the code, so every mismatch counts.
		/// </summary>
		public static bool IsLegacyMismatchPolicyDigest(XmlPolicyIdentifier policyIdentifier) {
			return false;
		}

		private static byte[] readOutput(Transform transform) {
			using (var stream = (Stream)transform.GetOutput(typeof(Stream)))
			using (var ms = new MemoryStream()) {
				stream.CopyTo(ms);
				return ms.ToArray();
			}
		}
	}
}
