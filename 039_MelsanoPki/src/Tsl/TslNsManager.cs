/*
 * Builds a namespace manager whose "default", "ns2" and "ds" prefixes are used by XPath lookups
 * such as "default:TSLSequenceNumber" in XmlSchemeInformation.
 */
using System.Xml;

namespace Melsano.Pki.Tsl
{

	internal class TslNsManager {
		public static XmlNamespaceManager GetManager(XmlDocument doc) {
			var manager = new XmlNamespaceManager(doc.NameTable);
			manager.AddNamespace("default", "http://uri.etsi.org/02231/v2#");
			manager.AddNamespace("ns2", "http://uri.etsi.org/02231/v2/additionaltypes#");
			manager.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");

			return manager;
		}
	}
}
