/*
 * Data models for XML signatures: namespace prefix bindings, locating an element through an XPath
 * and where to insert relative to it, the kinds of signed entity, and a decoded signature with its
 * signed element, certificate, timestamps and validation results.
 */
using Melsano.TelreTo.Api.CadesSignature;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.XmlSignature {

	public class NamespaceModel {
		public string Prefix { get; set; }
		public string Uri { get; set; }
	}

	/// <summary>
	/// Adds an insertion option to the inherited XPath, so a location says both which element is
	/// found and how the new node is placed against it.
	/// </summary>
	public class XmlElementLocationModel : XmlXPathModel {
		public XmlInsertionOptions InsertionOption { get; set; }
	}

	// Member names follow the PKI library's XmlInsertionOptions: the site converts by name.
	public enum XmlInsertionOptions {
		AppendChild = 1,
		PrependChild = 2,
		AppendSibling = 3,
		PrependSibling = 4
	}

	public enum XmlSignedEntityTypes {
		FullXml = 1,
		XmlElement = 2,
		DetachedResource = 3
	}

	public class XmlAttributeModel {
		public string LocalName { get; set; }
		public string Value { get; set; }
		public string NamespaceUri { get; set; }
	}

	public class XmlElementModel {
		public string LocalName { get; set; }
		public List<XmlAttributeModel> Attributes { get; set; }
		public string NamespaceUri { get; set; }
	}

	public class XmlSignatureModel {
		public XmlSignedEntityTypes Type { get; set; }
		public XmlElementModel SignedElement { get; set; }
		public SignatureAlgorithmAndValueModel Signature { get; set; }
		public SignaturePolicyIdentifierModel SignaturePolicy { get; set; }
		public CertificateModel Certificate { get; set; }
		public DateTimeOffset? SigningTime { get; set; }
		public DateTimeOffset? CertifiedDateReference { get; set; }
		/// <summary>
		/// Timestamps and archive timestamps are kept in separate lists, both using the CAdES
		/// timestamp model.
		/// </summary>
		public List<CadesTimestampModel> Timestamps { get; set; }
		public List<CadesTimestampModel> ArchiveTimestamps { get; set; }
		public ValidationResultsModel ValidationResults { get; set; }
	}
}
