/*
 * What is signed: a full XML document, one element, or a detached resource.
 */
namespace Melsano.Pki.Xml {
	public enum XmlSignedEntityTypes {
		FullXml = 1,
		XmlElement = 2,
		DetachedResource = 3
	}
}
