/*
 * An XmlName fixed to the XAdES prefix and the XAdES 1.3.2 namespace; only the local name varies.
 */
namespace Melsano.Pki.Xml {
	internal class XadesName : XmlName {

		public XadesName(string localName) : base(localName) {
		}

		public override string Prefix {
			get { return XmlNames.Prefix.Xades; }
		}

		public override string Namespace {
			get { return ExtendedSignedXml.XadesNamespaceUri; }
		}
	}
}
