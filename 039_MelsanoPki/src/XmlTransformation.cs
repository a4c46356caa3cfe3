using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki
{
	/// <summary>
	/// Base class of the XML transformations (canonicalizations, enveloped signature, XPath) used in
	/// XML signature references and canonicalization methods.
	/// </summary>
	public abstract class XmlTransformation
	{
		public static readonly XmlTransformation EnvelopedSignature = new EnvelopedSignatureXmlTransformation();
		public static readonly XmlTransformation C14N = new C14NXmlTransformation();
		public static readonly XmlTransformation C14NWithComments = new C14NWithCommentsXmlTransformation();
		public static readonly XmlTransformation ExclusiveC14N = new ExclusiveC14NXmlTransformation();
		public static readonly XmlTransformation ExclusiveC14NWithComments = new ExclusiveC14NWithCommentsXmlTransformation();

		protected XmlTransformation()
		{
		}

		public abstract string Name { get; }

		public abstract string Uri { get; }

		internal abstract System.Security.Cryptography.Xml.Transform GetTransform();

		/// <summary>
		/// The canonicalization methods (C14N 1.0 and exclusive C14N, with and without comments).
		/// </summary>
		public static List<XmlTransformation> GetCanonicalizations()
		{
			return new List<XmlTransformation> { C14N, C14NWithComments, ExclusiveC14N, ExclusiveC14NWithComments };
		}

		public static XmlTransformation CreateXPathTransformation(string xpath = null, Melsano.Pki.Xml.NamespaceManager nsm = null)
		{
			return new XPathXmlTransformation(xpath, nsm);
		}

		/// <summary>
		/// Gets the transformation with the given URI, or null if none has it.
		/// </summary>
		public static XmlTransformation GetInstanceByUri(string uri)
		{
			return GetCanonicalizations().Concat(new[] { EnvelopedSignature }).FirstOrDefault(x => x.Uri == uri);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
