/*
 * An XmlDocument whose default attributes, such as those a DTD supplies, are created through
 * CreateAttribute, so they appear as ordinary specified attributes.
 */
using System.Xml;

namespace Melsano.Pki.Xml {

	/// <summary>
	/// Class to extend the XmlDocument class
	/// </summary>
	internal class MyXmlDocument : XmlDocument {

		public MyXmlDocument() {
		}

		protected override XmlAttribute CreateDefaultAttribute(string prefix, string localName, string namespaceURI) {
			return base.CreateAttribute(prefix, localName, namespaceURI);
		}
	}
}
